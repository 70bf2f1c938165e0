/*
 * Turns one markup token into a typed modifier value. From and FromEnum choose a token parser
 * once, by value type, when a descriptor is built; Parser throws NotSupportedException there for a
 * type it cannot read. Resolve gets a reader from the range context's parameters, takes the token
 * in slot Slot and parses it. When the slot is empty or the token does not parse, it uses the
 * field's current value from the accessor instead. UniTextRanges.Layer then lays range rules over
 * the chosen value.
 */
using System;
using System.Globalization;
using System.Threading;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// A modifier field that markup can set per range: slot <see cref="Slot"/> of a range's
    /// parameter gives the value, and an empty slot leaves the field's own value. Every descriptor
    /// has an <see cref="Id"/> unique in the process.
    /// </summary>
    public abstract partial class ParameterDescriptor
    {
        /// <summary>
        /// A counter shared by all descriptor types; it starts at 0, so the first Id is 1.
        /// </summary>
        private static int lastId;

        protected ParameterDescriptor(StateAccessor accessor, int slot)
        {
            // A null accessor throws before an id is taken, so a failed construction uses up no
            // id.
            Accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));
            Slot = slot;
            // Interlocked gives distinct ids even when static initializers of different modifiers
            // run at the same time.
            Id = Interlocked.Increment(ref lastId);
        }

        public int Id { get; }

        public int Slot { get; }

        public StateAccessor Accessor { get; }

        public string Name => Accessor.Name;

        /// <summary>
        /// For an unsupported TValue, Parser throws here, so the failure happens while the
        /// declaring class's descriptors are initialized.
        /// </summary>
        public static ParameterDescriptor<TOwner, TValue> From<TOwner, TValue>(StateAccessor<TOwner, TValue> accessor, int slot)
            => new ParameterDescriptor<TOwner, TValue>(accessor, slot, Parser<TValue>());

        /// <summary>A parameter read by the field's own parser; null reads it as its type.</summary>
        internal static ParameterDescriptor<TOwner, TValue> From<TOwner, TValue>(StateAccessor<TOwner, TValue> accessor, int slot, TokenParser<TValue> parser)
            => new ParameterDescriptor<TOwner, TValue>(accessor, slot, parser ?? Parser<TValue>());

        /// <summary>
        /// Uses the stricter ParseEnum rather than the ParseEnumBoxed path that Parser chooses for
        /// enums.
        /// </summary>
        public static ParameterDescriptor<TOwner, TEnum> FromEnum<TOwner, TEnum>(StateAccessor<TOwner, TEnum> accessor, int slot)
            where TEnum : struct, Enum
            => new ParameterDescriptor<TOwner, TEnum>(accessor, slot, ParseEnum<TEnum>);

        /// <summary>The modifier's descriptor with the id, or null.</summary>
        public static ParameterDescriptor<TOwner, TValue> Find<TOwner, TValue>(TOwner modifier, int id) where TOwner : BaseModifier
        {
            ParameterDescriptorSet set = modifier?.Descriptors;
            // A null modifier or set gives null, and so does a descriptor whose TOwner or TValue
            // differs, through the as cast.
            return set?.Find(id) as ParameterDescriptor<TOwner, TValue>;
        }

        internal delegate bool TokenParser<TValue>(ReadOnlySpan<char> token, out TValue value);

        // Tokens read in the invariant culture: numbers, booleans (true/false/1/0), strings (decoded),
        // colours (#rgb, #rrggbb, #rrggbbaa or a name), unit values (12, 50%, 1.5em, +2), vectors (x y) and markup values.
        private static TokenParser<TValue> Parser<TValue>()
        {
            Type type = typeof(TValue);
            // The cast goes through Delegate because TokenParser<float> does not convert to
            // TokenParser<TValue> at compile time; at run time the types match, since type equals
            // float.
            if (type == typeof(float)) return (TokenParser<TValue>)(Delegate)(TokenParser<float>)ParameterReader.ParseFloat;
            if (type == typeof(int)) return (TokenParser<TValue>)(Delegate)(TokenParser<int>)ParseInt;
            if (type == typeof(bool)) return (TokenParser<TValue>)(Delegate)(TokenParser<bool>)ParseBool;
            if (type == typeof(string)) return (TokenParser<TValue>)(Delegate)(TokenParser<string>)ParseString;
            if (type == typeof(Color)) return (TokenParser<TValue>)(Delegate)(TokenParser<Color>)ParseColor;
            if (type == typeof(UnitValue)) return (TokenParser<TValue>)(Delegate)(TokenParser<UnitValue>)ParseUnit;
            if (type == typeof(Vector2)) return (TokenParser<TValue>)(Delegate)(TokenParser<Vector2>)ParseVector2;
            // Enums are checked only after the concrete types, and IMarkupValue comes last.
            if (type.IsEnum) return ParseEnumBoxed<TValue>;
            if (typeof(IMarkupValue).IsAssignableFrom(type)) return ParseMarkupValue<TValue>;
            throw new NotSupportedException("Parameters of type " + type.Name + " cannot be read from markup.");
        }

        /// <summary>
        /// Integer style allows surrounding whitespace and a sign but no fraction: "3.5" fails and
        /// falls back to the field's value.
        /// </summary>
        private static bool ParseInt(ReadOnlySpan<char> token, out int value) =>
            int.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);

        private static bool ParseBool(ReadOnlySpan<char> token, out bool value)
        {
            // Words match in any case, but digits only as exactly "1" or "0": "2" fails.
            if (token.EqualsIgnoreCase("true") || token.SequenceEqual("1")) { value = true; return true; }
            if (token.EqualsIgnoreCase("false") || token.SequenceEqual("0")) { value = false; return true; }
            value = false;
            return false;
        }

        private static bool ParseString(ReadOnlySpan<char> token, out string value)
        {
            // Always succeeds, so a string slot that is present always replaces the field's value.
            value = ParameterTokenizer.Decode(token);
            return true;
        }

        private static bool ParseColor(ReadOnlySpan<char> token, out Color value) =>
            ColorUtility.TryParseHtmlString(token.ToString(), out value);

        private static bool ParseUnit(ReadOnlySpan<char> token, out UnitValue value)
        {
            value = default;
            UnitKind kind = UnitKind.Absolute;
            // Suffixes are checked before signs: "50%" is Percent 50, "1.5em" is Em 1.5, "12px" is
            // Absolute 12, and "+2em" is Em, not Delta. Only an unsuffixed token such as "+2" or
            // "-5" becomes Delta, and it keeps its sign for ParseFloat.
            if (token.EndsWith("%")) { kind = UnitKind.Percent; token = token.Slice(0, token.Length - 1); }
            else if (token.EndsWith("em", StringComparison.OrdinalIgnoreCase)) { kind = UnitKind.Em; token = token.Slice(0, token.Length - 2); }
            else if (token.EndsWith("px", StringComparison.OrdinalIgnoreCase)) token = token.Slice(0, token.Length - 2);
            else if (token[0] == '+' || (token[0] == '-' && token.Length > 1)) kind = UnitKind.Delta;
            if (!ParameterReader.ParseFloat(token, out float number)) return false;
            value = new UnitValue(number, kind);
            return true;
        }

        // Two numbers apart by spaces: x then y.
        private static bool ParseVector2(ReadOnlySpan<char> token, out Vector2 value)
        {
            value = default;
            token = token.Trim();
            // Splits at the first space: "3 4" gives x 3 and y 4, extra spaces before y are
            // trimmed, and "3" alone fails.
            int split = token.IndexOf(' ');
            if (split < 0 || !ParameterReader.ParseFloat(token.Slice(0, split), out float x)
                || !ParameterReader.ParseFloat(token.Slice(split + 1).Trim(), out float y)) return false;
            value = new Vector2(x, y);
            return true;
        }

        /// <summary>
        /// A name must be defined, but a plain integer passes even when undefined: "7" for
        /// MarqueeMode gives (MarqueeMode)7, because IsDefined fails and int.TryParse succeeds.
        /// </summary>
        private static bool ParseEnum<TEnum>(ReadOnlySpan<char> token, out TEnum value) where TEnum : struct, Enum =>
            Enum.TryParse(token, true, out value) && (Enum.IsDefined(typeof(TEnum), value) || int.TryParse(token, out _));

        private static bool ParseEnumBoxed<TValue>(ReadOnlySpan<char> token, out TValue value)
        {
            // This path makes no IsDefined check, so any number the enum parser accepts passes.
            bool parsed = Enum.TryParse(typeof(TValue), token.ToString(), true, out object result);
            value = parsed ? (TValue)result : default;
            return parsed;
        }

        private static bool ParseMarkupValue<TValue>(ReadOnlySpan<char> token, out TValue value)
        {
            // For a class, default is null, so a new instance is made with its parameterless
            // constructor. For a struct, the boxed default is changed by FromToken, and unboxing
            // below returns that changed copy.
            IMarkupValue markup = (IMarkupValue)default(TValue) ?? (IMarkupValue)Activator.CreateInstance(typeof(TValue));
            markup.FromToken(ParameterTokenizer.Decode(token));
            value = (TValue)markup;
            // Always reports success, so a present markup slot always replaces the field's value.
            return true;
        }
    }

    /// <summary>A parameter of TOwner's field of type TValue.</summary>
    public sealed partial class ParameterDescriptor<TOwner, TValue> : ParameterDescriptor
    {
        private readonly StateAccessor<TOwner, TValue> accessor;
        private readonly TokenParser<TValue> parse;

        internal ParameterDescriptor(StateAccessor<TOwner, TValue> accessor, int slot, TokenParser<TValue> parse) : base(accessor, slot)
        {
            this.accessor = accessor;
            this.parse = parse;
        }

        /// <summary>Writes and reads the field's value as a property value.</summary>
        public PropertyValueAdapter<TValue> Values => (PropertyValueAdapter<TValue>)accessor.Values;

        /// <summary>The range's value: its parameter's slot when it holds one that reads, else the field's.</summary>
        public TValue Resolve(TOwner owner, in RangeApplyContext context)
        {
            // A fresh reader from the range's own parameters, used to look up this descriptor's
            // slot.
            ParameterReader reader = context.Parameters.GetReader();
            // For example, the slot token "50%" for a UnitValue parses to Percent 50. A missing
            // slot or a token that does not parse yields accessor.Get(owner), the field's current
            // value.
            TValue value = reader.TryGetSlot(Slot, out ReadOnlySpan<char> token) && parse(token, out TValue parsed) ? parsed : accessor.Get(owner);
            // Range rules are applied after the slot-or-field choice, so they build on that value.
            return UniTextRanges.Layer(owner, this, in context, value);
        }
    }
}
