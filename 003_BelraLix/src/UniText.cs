using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelraLix {

/// <summary>
/// Spans cannot outlive the call, so copy remove and add before storing them.
/// </summary>
internal delegate bool UndoSplice(int index, ReadOnlySpan<char> remove, ReadOnlySpan<char> add, out EditShape shape);

/// <summary>
/// The rich text component: a <see cref="UniTextBase"/> whose styles pair markup rules with the
/// modifiers their ranges turn on. The modifiers are enabled while the text is.
/// </summary>
[AddComponentMenu("BelraLix/UniText/UniText")]
public class UniText : UniTextBase
{
    [SerializeField] private List<UniTextStyle> styles = new List<UniTextStyle>();

    [NonSerialized] private readonly List<BaseModifier> enabled = new List<BaseModifier>();
    [NonSerialized] private readonly List<UniTextStyle> wholeText = new List<UniTextStyle>();
    [NonSerialized] private readonly List<UniTextStyle> all = new List<UniTextStyle>();

    /// <summary>The styles in the order their rules parse; call <see cref="RefreshStyles"/> after changing the list.</summary>
    public List<UniTextStyle> StyleList => styles;

    protected override IReadOnlyList<UniTextStyle> Styles
    {
        get
        {
            all.Clear();
            all.AddRange(styles);
            all.AddRange(wholeText);
            return all;
        }
    }

    /// <summary>Applies a TModifier to the whole text with the parameter, replacing the one set before.</summary>
    public void SetWholeText<TModifier>(string parameter) where TModifier : BaseModifier, new()
    {
        UniTextStyle style = wholeText.Find(s => s.modifiers[0] is TModifier);
        if (style == null)
        {
            style = new UniTextStyle(null, new TModifier());
            wholeText.Add(style);
        }
        else if (style.parameter == parameter) return;
        style.parameter = parameter;
        RefreshStyles();
    }

    /// <summary>Removes the TModifier that <see cref="SetWholeText{TModifier}"/> applied, if any.</summary>
    public void ClearWholeText<TModifier>() where TModifier : BaseModifier
    {
        if (wholeText.RemoveAll(s => s.modifiers[0] is TModifier) > 0) RefreshStyles();
    }

    /// <summary>Takes up the modifiers of the current styles and lets go of those no style holds any more.</summary>
    public void RefreshStyles()
    {
        var wanted = new List<BaseModifier>();
        foreach (UniTextStyle style in Styles)
            if (style?.modifiers != null)
                foreach (BaseModifier modifier in style.modifiers)
                    if (modifier != null && !wanted.Contains(modifier)) wanted.Add(modifier);
        foreach (BaseModifier modifier in enabled)
            if (!wanted.Contains(modifier)) modifier.Disable();
        enabled.Clear();
        if (isActiveAndEnabled)
        {
            foreach (BaseModifier modifier in wanted) modifier.Enable(this);
            enabled.AddRange(wanted);
        }
        SetDirty(UniTextDirty.Text);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        RefreshStyles();
    }

    protected override void OnDisable()
    {
        foreach (BaseModifier modifier in enabled) modifier.Disable();
        enabled.Clear();
        base.OnDisable();
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();
        foreach (BaseModifier modifier in enabled)
        {
            if (modifier is IPhaseModifier phase && phase.IsAnimating)
            {
                SetDirty(UniTextDirty.Mesh);
                break;
            }
        }
    }

    /// <summary>Helpers for modifiers that move a glyph's quad: four vertices from index i.</summary>
    public static class Glyph
    {
        public static Vector2 Center(Vector3[] verts, int i) =>
            new Vector2((verts[i].x + verts[i + 1].x + verts[i + 2].x + verts[i + 3].x) * 0.25f,
                (verts[i].y + verts[i + 1].y + verts[i + 2].y + verts[i + 3].y) * 0.25f);

        public static void Rotate(Vector3[] verts, int i, float cx, float cy, float radians)
        {
            float cos = Mathf.Cos(radians), sin = Mathf.Sin(radians);
            for (int k = i; k < i + 4; k++)
            {
                float x = verts[k].x - cx, y = verts[k].y - cy;
                verts[k].x = cx + x * cos - y * sin;
                verts[k].y = cy + x * sin + y * cos;
            }
        }

        public static void Scale(Vector3[] verts, int i, float cx, float cy, float sx, float sy)
        {
            for (int k = i; k < i + 4; k++)
            {
                verts[k].x = cx + (verts[k].x - cx) * sx;
                verts[k].y = cy + (verts[k].y - cy) * sy;
            }
        }
    }
}

}
