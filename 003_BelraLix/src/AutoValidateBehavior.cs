using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace BelraLix {
    /// <summary>
    /// Re-runs the input's validation chain automatically (on every change, on focus loss, or on
    /// submit) and sets the validation state. Re-validation uses the validators
    /// discovered on the owner each pass.
    /// </summary>
    [System.Serializable]
    [TypeGroup("Validation", 1)]
    [TypeDescription("Re-run validators automatically (on change, blur, or submit) to drive the error state")]
    public sealed partial class AutoValidateBehavior : InputBehavior {
        [SerializeField, StateProperty(nameof(NotifyChanged)), Tooltip("When the validators re-run.")] AutoValidateMode mode = AutoValidateMode.OnUnfocus;
        [System.NonSerialized] readonly List<InputValidatorBase> validators = new();

        protected override void OnEnable() {
            // On change -> re-check
            if (mode == AutoValidateMode.OnValueChanged || mode == AutoValidateMode.Always)
                editable.ValueChanged += OnValueChanged;
            // On focus loss -> check
            if (mode == AutoValidateMode.OnUnfocus)
                editable.Defocused += OnDefocused;
            // On submit -> check
            if (mode == AutoValidateMode.OnSubmit)
                editable.Submitted += OnSubmit;
            // Initial check on the next frame
            if (mode == AutoValidateMode.Always)
                editable.FrameTicked += InitialValidate;
        }

        /// <summary>
        /// Detaches all four handlers whatever the current mode, so every combination OnEnable
        /// could have attached is covered.
        /// </summary>
        protected override void OnDisable() {
            editable.ValueChanged -= OnValueChanged;
            editable.Defocused -= OnDefocused;
            editable.Submitted -= OnSubmit;
            editable.FrameTicked -= InitialValidate;
        }

        void InitialValidate(float dt) {
            // Unsubscribes before validating so the initial check runs only once.
            editable.FrameTicked -= InitialValidate;
            Validate();
        }
        void OnValueChanged(string _) { Validate(); }
        void OnDefocused(EditingEndReason _) { Validate(); }
        void OnSubmit(string _) { Validate(); }

        /// <summary>
        /// The list is refilled on every pass, so added or removed validators take effect on the
        /// next check.
        /// </summary>
        void Validate() {
            validators.Clear();
            editable.GetBehaviors(validators);
            foreach (var validator in validators) {
                var state = validator.Validate(editable);
                // The first failing validator wins, and the ones after it are not run.
                if (!state.IsValid) {
                    editable.SetValidation(state);
                    return;
                }
            }
            // Reached only if every validator passed, including when none were found.
            editable.SetValidation(ValidationState.Valid());
        }
    }
}
