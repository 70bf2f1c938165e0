using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// The project's UniText settings, loaded from Resources/UniTextSettings.asset: the font stack
    /// a text without one of its own uses, and the metric fonts mixed in one text are matched by.
    /// Without the asset there is no default font and no normalization.
    /// </summary>
    public sealed class UniTextSettings : BelraLixSettingsAsset<UniTextSettings>
    {
        [SerializeField]
        [Tooltip("The fonts of every text that has no font stack of its own.")]
        FontStack defaultFontStack;
        [SerializeField]
        [Tooltip("The metric fallback fonts are scaled to match with the primary font.")]
        FontNormalizeMetric fontNormalizeMetric = FontNormalizeMetric.None;
        [SerializeField]
        [Tooltip("The matched metric as a fraction of the em; 0 takes the primary font's own.")]
        float fontNormalizeTarget;

        public static FontStack DefaultFontStack => InstanceSilent != null ? InstanceSilent.defaultFontStack : null;

        public static FontNormalizeMetric FontNormalizeMetric => InstanceSilent != null ? InstanceSilent.fontNormalizeMetric : FontNormalizeMetric.None;

        public static float FontNormalizeTarget => InstanceSilent != null ? InstanceSilent.fontNormalizeTarget : 0f;
    }
}
