#pragma warning disable LSCG0008, LSCG0012

using global::System;
using global::System.Collections.Generic;
using global::UnityEngine;

namespace BelraLix
{
    /// <summary>Bitmask selecting which of <see cref="AndroidImeFlags"/> apply.</summary>
    [Flags]
    public enum AndroidImeFlags
    {
        /// <summary>
        /// Zero means no flags; combine the others with bitwise OR, e.g. NoPersonalizedLearning |
        /// ForceAscii = 3.
        /// </summary>
        None = 0,
        /// <summary>Asks the keyboard to disable personalized (history) learning.</summary>
        NoPersonalizedLearning = 1 << 0,
        /// <summary>Forces ASCII-only input.</summary>
        ForceAscii = 1 << 1,
    }

    /// <summary>Where an arc vertical offset is measured from.</summary>
    public enum ArcOrigin : global::System.Byte
    {
        /// <summary>
        /// Values follow declaration order (Alignment = 0 through Right = 3) in a single byte, so
        /// reordering changes every stored value.
        /// </summary>
        Alignment,
        Left,
        Center,
        Right
    }

    /// <summary>
    /// Rich-text attribute keys.
    /// </summary>
    public static class AttributeKeys
    {
        /// <summary>
        /// Constant names and key text differ in places (LetterSpacing is "cspace"), and three keys
        /// are camelCase, so refer to these constants rather than retyping the strings.
        /// </summary>
        public const string Color = "color";
        public const string Alpha = "alpha";
        public const string Bold = "bold";
        public const string Italic = "italic";
        public const string Ellipsis = "ellipsis";
        public const string Size = "size";
        public const string LetterSpacing = "cspace";
        public const string CharacterWidth = "cwidth";
        public const string WordSpacing = "wspace";
        public const string Variation = "variation";
        public const string SmallCaps = "smallcaps";
        public const string FontFeature = "fontFeature";
        public const string ScriptPosition = "scriptPosition";
        public const string Language = "language";
        public const string Font = "font";
        public const string Arc = "arc";
        public const string Curve = "curve";
        public const string Wave = "wave";
        public const string Bounce = "bounce";
        public const string Shake = "shake";
        public const string Float = "float";
        public const string Wobble = "wobble";
        public const string Pendulum = "pendulum";
        public const string Spin = "spin";
        public const string Pulse = "pulse";
        public const string Glitch = "glitch";
        public const string Deform = "deform";
        public const string ColorGlyphField = "colorGlyphField";
    }

    /// <summary>
    /// Mobile keyboard auto-capitalization mode (TouchScreenKeyboard.autocapitalization).
    /// No effect on desktop, where the OS IME owns capitalization handling.
    /// </summary>
    public enum AutoCapitalization
    {
        /// <summary>
        /// Default is 0, so an unset field keeps the keyboard's own behavior; None is a separate,
        /// explicit choice.
        /// </summary>
        Default,
        None,
        Words,
        Sentences,
        AllCharacters,
    }

    /// <summary>
    /// Mobile keyboard auto-correction mode (TouchScreenKeyboard.autocorrection).
    /// The default (<see cref="Default"/>) enables correction unless the keyboard type
    /// implies it is unwanted (email/password/URL/numeric/...). No effect on desktop.
    /// </summary>
    public enum AutoCorrection
    {
        /// <summary>
        /// As the zero value, Default is what a fresh or unset field gets: the
        /// keyboard-type-dependent behavior above.
        /// </summary>
        Default,
        Enabled,
        Disabled,
    }

    /// <summary>Native saved-value prefill; unsupported backends push no value.</summary>
    public enum AutofillHint
    {
        /// <summary>
        /// Zero value: a field left unset requests no prefill.
        /// </summary>
        None,
        Username,
        Password,
        NewPassword,
        OneTimeCode,
        EmailAddress,
        TelephoneNumber,
        Name,
        GivenName,
        FamilyName,
        PostalAddress,
        PostalCode,
        CreditCardNumber,
        URL,
    }

    /// <summary>
    /// When the <see cref="InputFieldConfig.Validator"/> runs. Input mode only ever validates
    /// full structural commits (commit and submit); these mode values govern grapheme-aware text
    /// filtering and Input field notifications.
    /// </summary>
    public enum AutoValidateMode
    {
        /// <summary>Every input and commit edit.</summary>
        OnValueChanged,
        /// <summary>Field deselection only.</summary>
        OnUnfocus,
        /// <summary>Explicit Submit only.</summary>
        OnSubmit,
        /// <summary>Every field transaction (currently equivalent to OnSubmit).</summary>
        Always,
    }

    /// <summary>Bitmask of recognized variation-axis tag bits supported by the runtime.</summary>
    [Flags]
    internal enum AxisMask : byte
    {
        /// <summary>
        /// Five of the eight byte bits are used; all axes together give 31 (1 + 2 + 4 + 8 + 16),
        /// leaving room for three more single-bit axes.
        /// </summary>
        None = 0,
        Wght = 1 << 0,
        Wdth = 1 << 1,
        Ital = 1 << 2,
        Slnt = 1 << 3,
        Opsz = 1 << 4,
    }

    /// <summary>A resolved axis value, ready for the evaluator's <c>AxisResolved</c> array.</summary>
    internal struct AxisValue
    {
        /// <summary>The resolved value, already clamped into the axis' effective range.</summary>
        public float value;

        /// <summary>Original mode, retained for baking.</summary>
        public AxisValueMode mode;
    }

    /// <summary>How an <see cref="AxisValue.value"/> relates to the axis' default.</summary>
    internal enum AxisValueMode : global::System.Byte
    {
        /// <summary>Absolute user-space value, clamped to the axis' min/max.</summary>
        Absolute,
        /// <summary>Remap against the axis' [min, max].</summary>
        Percent,
        /// <summary>Axis default + delta, clamped.</summary>
        Delta,
    }
}
#pragma warning restore LSCG0008, LSCG0012
