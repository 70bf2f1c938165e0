using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// The project's UniText settings, loaded from Resources/UniTextSettings.asset: the font stack
    /// a text without one of its own uses, the metric fonts mixed in one text are matched by, and the
    /// commands every field's menu offers through <see cref="ProjectCommands"/>. Without the asset there is
    /// no default font, no normalization and no project command.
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
        [SerializeReference]
        [Tooltip("The commands every field's menu offers, in order.")]
        List<TextCommandSource> commands = new List<TextCommandSource> { new CutCommand(), new CopyCommand(), new PasteCommand(), new SelectAllCommand() };

        public static class Members
        {
            public static readonly StateMember Commands = StateMember.Create<UniTextSettings>(1);
        }

        public static FontStack DefaultFontStack => InstanceSilent != null ? InstanceSilent.defaultFontStack : null;

        public static FontNormalizeMetric FontNormalizeMetric => InstanceSilent != null ? InstanceSilent.fontNormalizeMetric : FontNormalizeMetric.None;

        public static float FontNormalizeTarget => InstanceSilent != null ? InstanceSilent.fontNormalizeTarget : 0f;

        /// <summary>The project's commands; an edit publishes <see cref="Members.Commands"/> to <c>Changed</c>.</summary>
        public static StateList<TextCommandSource> Commands => new StateList<TextCommandSource>(InstanceSilent, CommandsAccess.Instance);

        sealed class CommandsAccess : IStateListAccess<TextCommandSource>
        {
            internal static readonly CommandsAccess Instance = new CommandsAccess();

            public int Count(object owner) => owner is UniTextSettings settings && settings.commands != null ? settings.commands.Count : 0;

            public TextCommandSource Get(object owner, int index) => ((UniTextSettings)owner).commands[index];

            public void Mutate(object owner, in StateListMutation<TextCommandSource> mutation)
            {
                if (owner is not UniTextSettings settings)
                    throw new InvalidOperationException("There is no UniTextSettings asset to hold the project's commands.");
                StateListRules.ValidateReferences(in mutation, false, false, "commands");
                mutation.CaptureCommitted();
                mutation.ApplyTo(settings.commands ??= new List<TextCommandSource>());
                if (settings.IsInstance) Publish(Members.Commands);
            }
        }
    }
}
