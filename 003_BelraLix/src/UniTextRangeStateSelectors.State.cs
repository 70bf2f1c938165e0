using System.CodeDom.Compiler;

namespace BelraLix
{
    public sealed partial class NotRangeStateSelector
    {
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public RangeStateSelector Selector
        {
            get => selector;
            set
            {
                if (ReferenceEquals(selector, value)) return;
                RangeStateSelector previous = selector;
                selector = value;
                ApplySelectorChange(previous, value);
            }
        }
    }

    public sealed partial class InteractionRangeStateSelector
    {
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public InteractionSignalMask Required
        {
            get => required;
            set
            {
                if (ValueEquality<InteractionSignalMask>.Same(required, value)) return;
                required = value; NotifyConfigurationChanged();
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public InteractionSignalMask Excluded
        {
            get => excluded;
            set
            {
                if (ValueEquality<InteractionSignalMask>.Same(excluded, value)) return;
                excluded = value; NotifyConfigurationChanged();
            }
        }

    }
}
