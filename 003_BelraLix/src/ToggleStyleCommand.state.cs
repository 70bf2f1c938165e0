namespace BelraLix
{
    public partial class ToggleStyleCommand
    {
        public new static class Members
        {
            public static readonly StateMember Title = TextCommand.Members.Title;
            public static readonly StateMember Style = StateMember.Create<ToggleStyleCommand>(2);
        }

        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public IFormatStyleSource Style
        {
            get => style;
            set => __LS_Set_style(value);
        }

        private void __LS_Set_style(IFormatStyleSource candidate)
        {
            if (ReferenceEquals(style, candidate)) return;
            StateOwnership.ValidateTransition(style, candidate, this);
            var __lsPrevious = style;
            style = candidate;
            StateOwnership.Reconcile(__lsPrevious, style, this);
            ApplyStyleChange(__lsPrevious, style);
        }

        protected override TextCommand __LS_CreateStateCopyCore() => new ToggleStyleCommand();
    }
}
