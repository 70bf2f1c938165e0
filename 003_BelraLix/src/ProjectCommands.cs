/*
 * Exposes the command list kept in the project's UniText settings as a single command source.
 * AddEntries walks UniTextSettings.Commands and lets each command add its own entries. Change
 * tracking starts lazily: the first NestedChanged subscriber hooks the settings Changed event and
 * binds each listed command's NestedChanged to a relay, and removing the last subscriber undoes
 * both. A change to the Commands member reconciles those bindings with the new list, then notifies
 * subscribers.
 */
using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// The project's commands, written once in the project settings
    /// (Project Settings → BelraLix → UniText) and available on every field.
    /// </summary>
    [Serializable]
    [TypeDescription("The project's commands, from Project Settings → BelraLix → UniText")]
    public sealed class ProjectCommands : TextCommandSource
    {
        [NonSerialized] EventSubscribers<Action> nestedChanged;
        [NonSerialized] Action nestedChangedCallback;
        [NonSerialized] SettingsChangedHandler settingsChangedCallback;
        [NonSerialized] ReferenceBinding<TextCommandSource> boundCommands;

        internal override event Action NestedChanged
        {
            add
            {
                if (!nestedChanged.HasSubscribers)
                {
                    BelraLixSettingsAsset<UniTextSettings>.Changed +=
                        settingsChangedCallback ??= OnSettingsChanged;

                    BindCommands();
                }

                nestedChanged.Add(value);
            }

            remove
            {
                // Removing while nothing is subscribed does nothing, so the settings event is
                // never unhooked twice.
                if (!nestedChanged.HasSubscribers) return;
                nestedChanged.Remove(value);
                if (nestedChanged.HasSubscribers) return;

                BelraLixSettingsAsset<UniTextSettings>.Changed -= settingsChangedCallback;
                boundCommands?.Clear();
            }
        }

        void OnSettingsChanged(in StateChange change)
        {
            // Settings changes that do not touch Commands are ignored. Rebinding comes before
            // raising, so commands newly in the list are already relayed by the time subscribers
            // react.
            if (!BelraLixSettingsAsset<UniTextSettings>.Affects(
                    in change, UniTextSettings.Members.Commands))
                return;

            BindCommands();
            RaiseNestedChanged();
        }

        void BindCommands()
        {
            // The callbacks are cached in fields so that attach and detach pass the same delegate
            // each time.
            nestedChangedCallback ??= RaiseNestedChanged;

            boundCommands ??= new ReferenceBinding<TextCommandSource>(
                attach: command => command.NestedChanged += nestedChangedCallback,
                detach: command => command.NestedChanged -= nestedChangedCallback);

            boundCommands.Reconcile<TextCommandSource>(UniTextSettings.Commands);
        }

        void RaiseNestedChanged()
            => EventSubscribersInvocation.Invoke(ref nestedChanged);

        internal override void AddEntries(in TextCommandContext context, TextMenuEntries entries)
        {
            StateList<TextCommandSource> commands = UniTextSettings.Commands;
            for (int i = 0; i < commands.Count; i++)
                commands[i].AddEntries(in context, entries);
        }

        /// <summary>
        /// The entries added here belong to the listed commands, so none of them should run through
        /// this source.
        /// </summary>
        internal override void RunEntry(in TextCommandContext context, int variant)
            => throw new InvalidOperationException(
                $"{nameof(ProjectCommands)} contributes the entries of the project's commands; each runs its own.");
    }
}
