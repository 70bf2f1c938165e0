/*
 * Holds one interactive range's resolved interaction settings as an immutable value: the
 * constructor copies each argument into the readonly field of the same name, so the settings
 * cannot be changed once the value is built.
 */
namespace BelraLix
{
    /// <summary>How an interactive range takes part in interaction, as its modifier and markup resolved it.</summary>
    public readonly struct InteractiveRangeSettings
    {
        public readonly int priority;
        public readonly RangeInteractionScope activationScope;
        /// <summary>
        /// Padding and minimum size are UnitVector2 values, which carry their numbers together with
        /// a unit kind such as absolute or em, not bare pixels.
        /// </summary>
        public readonly UnitVector2 hitPadding;
        public readonly UnitVector2 minimumHitSize;
        public readonly WrappedGapPolicy wrappedGapPolicy;
        public readonly RangeWhitespacePolicy whitespacePolicy;
        public readonly InlineObjectPolicy inlineObjectPolicy;
        /// <summary>
        /// The profile is held as a PointerRoutingProfileRef, not as the plain string the
        /// modifier's routingProfile field stores.
        /// </summary>
        public readonly PointerRoutingProfileRef routingProfile;
        public readonly bool focusable;

        public InteractiveRangeSettings(int priority, RangeInteractionScope activationScope, UnitVector2 hitPadding, UnitVector2 minimumHitSize,
            WrappedGapPolicy wrappedGapPolicy, RangeWhitespacePolicy whitespacePolicy, InlineObjectPolicy inlineObjectPolicy,
            PointerRoutingProfileRef routingProfile, bool focusable)
        {
            this.priority = priority;
            this.activationScope = activationScope;
            this.hitPadding = hitPadding;
            this.minimumHitSize = minimumHitSize;
            this.wrappedGapPolicy = wrappedGapPolicy;
            this.whitespacePolicy = whitespacePolicy;
            this.inlineObjectPolicy = inlineObjectPolicy;
            this.routingProfile = routingProfile;
            this.focusable = focusable;
        }
    }
}
