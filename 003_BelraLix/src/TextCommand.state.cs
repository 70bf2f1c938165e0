namespace BelraLix
{
    public abstract partial class TextCommand
    {
        public static class Members
        {
            public static readonly StateMember Title = StateMember.Create<TextCommand>(1);
        }

        /// <summary>A new command of the same type for a state copy; null copies by reflection.</summary>
        protected virtual TextCommand __LS_CreateStateCopyCore() => null;
    }
}
