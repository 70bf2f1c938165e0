using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace BelraLix
{
    /// <summary>
    /// A generic UI control bound to one <see cref="TextCommand"/>: applicable or not, active or
    /// not, it mirrors state and runs <see cref="TextCommand.Execute"/> on press.
    /// <para />
    /// A setter never runs a command: the binding
    /// (<see cref="UniTextEditable.ActiveEditorChanged"/>), focus, the clipboard change, and the
    /// bound field's selection, text and caret changes all re-mirror enablement - an inapplicable
    /// control goes non-interactive and an active verb shows toggled down. A press re-checks
    /// <see cref="TextCommand.IsApplicable"/> and then runs <see cref="TextCommand.Execute"/> against
    /// a <see cref="TextCommandContext"/> built from the configured target, or from the field being
    /// edited when no target is set.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("BelraLix/UniText/TextCommandButton")]
    [RequireComponent(typeof(FocusGuard))]
    public sealed class TextCommandButton : MonoBehaviour, IStateOwnershipContainer, IStateMemberReplay, IStateAccessSource, IPropertySource
    {
        [StateProperty(nameof(ApplyCommandChange), Owned = true)]
        [SerializeReference, TypeSelector, HideTitle,
         Tooltip("Command the control runs.")]
        private TextCommand command = new ToggleStyleCommand();

        [StateProperty(nameof(ApplyTargetChange))]
        [SerializeField, Tooltip("Field the command acts on. Empty = the field being edited.")]
        private UniTextSelectable target;

        private Button button;
        private Toggle toggle;
        private UniTextSelectable boundField;
        private UniTextEditable boundEditable;
        private bool live;

        private void OnEnable()
        {
            button = GetComponent<Button>();
            toggle = button == null ? GetComponent<Toggle>() : null;
            if (button == null && toggle == null)
            {
                throw new InvalidOperationException(
                    $"{nameof(TextCommandButton)} on '{name}' needs a {nameof(Button)} or a {nameof(Toggle)} " +
                    "on the same GameObject.");
            }

            if (button != null)
            {
                button.onClick.AddListener(Run);
            }
            else
            {
                toggle.onValueChanged.AddListener(OnToggled);
            }

            UniTextEditable.ActiveEditorChanged += Rebind;
            UniTextClipboard.Written += Refresh;

            live = true;
            Rebind();
        }

        private void OnDisable()
        {
            live = false;

            UniTextEditable.ActiveEditorChanged -= Rebind;
            UniTextClipboard.Written -= Refresh;

            if (button != null)
            {
                button.onClick.RemoveListener(Run);
            }

            if (toggle != null)
            {
                toggle.onValueChanged.RemoveListener(OnToggled);
            }

            Bind(null);
        }

        private void OnApplicationFocus(bool focused)
        {
            // Enablement derives from IsApplicable on the bound field's context, which may change while unfocused.
            if (focused && live)
            {
                Refresh();
            }
        }

        // ---- lifecycle hooks -----------------------------------------------
        private void ApplyCommandChange(TextCommand previous, TextCommand current)
        {
            if (live)
            {
                Refresh();
            }
        }

        private void ApplyTargetChange()
        {
            // The configured field wins over the ambient binding: rebind.
            if (live)
            {
                Rebind();
            }
        }

        // ---- binding ---------------------------------------------------------
        private void Rebind()
        {
            UniTextEditable editor = UniTextEditable.ActiveEditor;
            Bind(target != null ? target : (editor != null ? editor.Selectable : null));
            Refresh();
        }

        /// <summary>Re-points the signal subscriptions at the new bound field. Rebinding to the same
        /// field is free: the subscriptions are only swapped across fields.</summary>
        private void Bind(UniTextSelectable field)
        {
            UniTextEditable editable = field != null ? field.editable : null;
            if (ReferenceEquals(field, boundField) && ReferenceEquals(editable, boundEditable))
            {
                return;
            }

            if (boundField != null)
            {
                boundField.SelectionChanged -= OnSelectionChanged;
            }

            if (boundEditable != null)
            {
                boundEditable.TextChanged -= Refresh;
                boundEditable.CaretContextChanged -= OnCaretContextChanged;
            }

            boundField = field;
            boundEditable = editable;

            if (boundField != null)
            {
                boundField.SelectionChanged += OnSelectionChanged;
            }

            if (boundEditable != null)
            {
                boundEditable.TextChanged += Refresh;
                boundEditable.CaretContextChanged += OnCaretContextChanged;
            }
        }

        private void OnSelectionChanged(SelectionChangedArgs args)
        {
            Refresh();
        }

        private void OnCaretContextChanged(CaretContext context)
        {
            Refresh();
        }

        private void OnToggled(bool on)
        {
            Run();
        }

        private void Run()
        {
            if (command != null && boundField != null && boundField.isActiveAndEnabled)
            {
                TextCommandContext context = new TextCommandContext(boundField);
                if (command.IsApplicable(context))
                {
                    command.Execute(context);
                    return;
                }
            }

            // Not applicable after all (the target went away between the last refresh and the press):
            // restate the control rather than leave it stale.
            Refresh();
        }

        private void Refresh()
        {
            bool applicable = false;
            bool active = false;

            if (command != null && boundField != null && boundField.isActiveAndEnabled)
            {
                // Active is only meaningful on ground the command applies to.
                TextCommandContext context = new TextCommandContext(boundField);
                applicable = command.IsApplicable(context);
                active = applicable && command.IsActive(context);
            }

            if (button != null)
            {
                button.interactable = applicable;
            }

            if (toggle != null)
            {
                toggle.interactable = applicable;
                toggle.SetIsOnWithoutNotify(active);
            }
        }

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;

        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public TextCommand Command
        {
            get => command;
            set => __LS_Set_command(value);
        }

        private void __LS_Set_command(TextCommand candidate)
        {
            if (ReferenceEquals(command, candidate))
            {
                command = candidate;
                return;
            }

            StateOwnership.ValidateTransition<TextCommand>(command, candidate, this);
            TextCommand __lsPrevious = command;
            command = candidate;
            StateOwnership.Reconcile(__lsPrevious, command, this);
            try
            {
                __LS_Notify_command(__lsPrevious);
                StateOwnership.ValidateTransition<TextCommand>(candidate, command, this);
                StateOwnership.Reconcile(candidate, command, this);
            }
            catch (Exception __lsInitialFailure)
            {
                TextCommand __lsFailedCurrent = command;
                command = __lsPrevious;
                StateOwnership.Reconcile(candidate, command, this);
                if (!ReferenceEquals(__lsFailedCurrent, candidate))
                {
                    StateOwnership.Reconcile(__lsFailedCurrent, command, this);
                }
                try
                {
                    __LS_Notify_command(__lsFailedCurrent);
                    StateOwnership.ValidateTransition<TextCommand>(__lsPrevious, command, this);
                    StateOwnership.Reconcile(__lsPrevious, command, this);
                }
                catch (Exception __lsRollbackFailure)
                {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.",
                        __lsInitialFailure,
                        __lsRollbackFailure);
                }
                throw;
            }
        }

        private void __LS_Notify_command(TextCommand previous)
        {
            ApplyCommandChange(previous, command);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public UniTextSelectable Target
        {
            get => target;
            set => __LS_Set_target(value);
        }

        private void __LS_Set_target(UniTextSelectable candidate)
        {
            if (ReferenceEquals(target, candidate))
            {
                target = candidate;
                return;
            }

            UniTextSelectable __lsPrevious = target;
            target = candidate;
            try
            {
                ApplyTargetChange();
            }
            catch (Exception __lsInitialFailure)
            {
                target = __lsPrevious;
                try
                {
                    ApplyTargetChange();
                }
                catch (Exception __lsRollbackFailure)
                {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.",
                        __lsInitialFailure,
                        __lsRollbackFailure);
                }
                throw;
            }
        }

        private void __LS_InitializeOwnedStateCore()
        {
            StateOwnership.Initialize(this);
        }

        private void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor)
        {
            visitor.Visit(command);
        }

        private void __LS_BindStateCollectionsCore()
        {
        }

        private void __LS_ValidateDeserializedStateCore()
        {
            StateOwnership.ValidateTransition<TextCommand>(null, command, this);
        }

        private bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            if (source is TextCommandButton other && member == Members.Target)
            {
                __LS_Set_target(other.target);
                return true;
            }
            return false;
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor)
        {
            __LS_VisitOwnedStateCore(visitor);
        }

        bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source, StateMember member)
        {
            if (source is null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (!member.IsValid)
            {
                throw new ArgumentException("A generated member token is required.", nameof(member));
            }
            return __LS_ReplayStateMemberCore(source, member);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize()
        {
            __LS_ValidateDeserializedStateCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        public static class Members
        {
            public static readonly StateMember Command = StateMember.Create<TextCommandButton>(1);
            public static readonly StateMember Target = StateMember.Create<TextCommandButton>(2);
        }

        public static class StateAccess
        {
            public static readonly StateAccessor<TextCommandButton, TextCommand> Command = new StateAccessor<TextCommandButton, TextCommand>(
                Members.Command,
                "command",
                __lsOwner => __lsOwner.command,
                (__lsOwner, __lsValue) => __lsOwner.__LS_Set_command(__lsValue),
                (Action<TextCommandButton>)null,
                GeneratedPropertyValues.__Value_BelraLix_002eTextCommand.Adapter
            );
            public static readonly StateAccessor<TextCommandButton, UniTextSelectable> Target = new StateAccessor<TextCommandButton, UniTextSelectable>(
                Members.Target,
                "target",
                __lsOwner => __lsOwner.target,
                (__lsOwner, __lsValue) => __lsOwner.__LS_Set_target(__lsValue),
                __lsOwner => __lsOwner.ApplyTargetChange(),
                PropertyValueAdapters.Get<UniTextSelectable>()
            );

            private static readonly StateAccessor[] __lsOwnAccess = { Command, Target };
            public static readonly StateAccessor[] All = __lsOwnAccess;
            private static readonly StateAccessor[] __lsOwnMarked = StateAccessors.None;
            public static readonly StateAccessor[] Marked = __lsOwnMarked;
        }

        public static class PropertyAccess
        {
            public static readonly PropertyReader<TextCommandButton, CancellationToken> destroyCancellationToken = new PropertyReader<TextCommandButton, CancellationToken>(
                nameof(destroyCancellationToken),
                __LS_Owner => __LS_Owner.destroyCancellationToken
            );
            public static readonly PropertyAccessor<TextCommandButton, bool> useGUILayout = new PropertyAccessor<TextCommandButton, bool>(
                nameof(useGUILayout),
                __LS_Owner => __LS_Owner.useGUILayout,
                (__LS_Owner, __LS_Value) => __LS_Owner.useGUILayout = __LS_Value,
                PropertyValueAdapters.Get<bool>()
            );
            public static readonly PropertyReader<TextCommandButton, bool> didStart = new PropertyReader<TextCommandButton, bool>(
                nameof(didStart),
                __LS_Owner => __LS_Owner.didStart
            );
            public static readonly PropertyReader<TextCommandButton, bool> didAwake = new PropertyReader<TextCommandButton, bool>(
                nameof(didAwake),
                __LS_Owner => __LS_Owner.didAwake
            );
            public static readonly PropertyAccessor<TextCommandButton, bool> enabled = new PropertyAccessor<TextCommandButton, bool>(
                nameof(enabled),
                __LS_Owner => __LS_Owner.enabled,
                (__LS_Owner, __LS_Value) => __LS_Owner.enabled = __LS_Value,
                PropertyValueAdapters.Get<bool>()
            );
            public static readonly PropertyReader<TextCommandButton, bool> isActiveAndEnabled = new PropertyReader<TextCommandButton, bool>(
                nameof(isActiveAndEnabled),
                __LS_Owner => __LS_Owner.isActiveAndEnabled
            );
            public static readonly PropertyReader<TextCommandButton, UnityEngine.Transform> transform = new PropertyReader<TextCommandButton, UnityEngine.Transform>(
                nameof(transform),
                __LS_Owner => __LS_Owner.transform
            );
            public static readonly PropertyReader<TextCommandButton, UnityEngine.TransformHandle> transformHandle = new PropertyReader<TextCommandButton, UnityEngine.TransformHandle>(
                nameof(transformHandle),
                __LS_Owner => __LS_Owner.transformHandle
            );
            public static readonly PropertyReader<TextCommandButton, UnityEngine.GameObject> gameObject = new PropertyReader<TextCommandButton, UnityEngine.GameObject>(
                nameof(gameObject),
                __LS_Owner => __LS_Owner.gameObject
            );
            public static readonly PropertyAccessor<TextCommandButton, string> tag = new PropertyAccessor<TextCommandButton, string>(
                nameof(tag),
                __LS_Owner => __LS_Owner.tag,
                (__LS_Owner, __LS_Value) => __LS_Owner.tag = __LS_Value,
                PropertyValueAdapters.Get<string>()
            );
            public static readonly PropertyAccessor<TextCommandButton, string> name = new PropertyAccessor<TextCommandButton, string>(
                nameof(name),
                __LS_Owner => __LS_Owner.name,
                (__LS_Owner, __LS_Value) => __LS_Owner.name = __LS_Value,
                PropertyValueAdapters.Get<string>()
            );
            public static readonly PropertyAccessor<TextCommandButton, UnityEngine.HideFlags> hideFlags = new PropertyAccessor<TextCommandButton, UnityEngine.HideFlags>(
                nameof(hideFlags),
                __LS_Owner => __LS_Owner.hideFlags,
                (__LS_Owner, __LS_Value) => __LS_Owner.hideFlags = __LS_Value,
                PropertyValueAdapters.Enum<UnityEngine.HideFlags>(__LS_Value => (long)__LS_Value, __LS_Value => (UnityEngine.HideFlags)__LS_Value)
            );

            private static readonly IPropertyReader[] __lsOwnProperties = { StateAccess.Command, StateAccess.Target, destroyCancellationToken, useGUILayout, didStart, didAwake, enabled, isActiveAndEnabled, transform, transformHandle, gameObject, tag, name, hideFlags };
            public static readonly IPropertyReader[] __LS_Table = __lsOwnProperties;
        }
    }

    /// <summary>Anchor for one placement request: a UI-space point, an optional target rect, and
    /// what triggered the menu.</summary>
    public readonly struct TextMenuPlacement
    {
        /// <summary>UI-space point the menu is placed at.</summary>
        public Vector2 Point { get; }

        /// <summary>UI-space target rect; meaningful when <see cref="HasTarget"/> is set.</summary>
        public Rect Target { get; }
        public bool HasTarget { get; }
        public TextMenuTrigger Trigger { get; }

        public TextMenuPlacement(Vector2 point, Rect target, bool hasTarget, TextMenuTrigger trigger)
        {
            Point = point;
            Target = target;
            HasTarget = hasTarget;
            Trigger = trigger;
        }
    }

    /// <summary>
    /// UI shell that shows a list of menu entries at a placement, reports the chosen entry by index
    /// through the supplied callback, and hides again.
    /// </summary>
    public abstract class TextContextMenu : MonoBehaviour
    {
        internal object PresentationOwner { get; set; }
        public abstract bool IsVisible { get; }
        public abstract void Show(in TextMenuPlacement placement,
                                  IReadOnlyList<TextMenuEntry> entries,
                                  Action<int> invoke);
        public abstract void Hide();
        public virtual void HandleKey(NativeKeyCode key, NativeModifiers modifiers) { }
    }
}
