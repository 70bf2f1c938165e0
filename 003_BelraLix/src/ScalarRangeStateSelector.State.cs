using System.CodeDom.Compiler;

namespace BelraLix
{
    public sealed partial class ScalarRangeStateSelector
    {
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public ScalarSignalComparison Comparison
        {
            get => comparison;
            set
            {
                if (ValueEquality<ScalarSignalComparison>.Same(comparison, value)) return;
                comparison = value; NotifyConfigurationChanged();
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public BuiltInScalarSignal Signal
        {
            get => signal;
            set
            {
                if (ValueEquality<BuiltInScalarSignal>.Same(signal, value)) return;
                signal = value; NotifyConfigurationChanged();
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Threshold
        {
            get => threshold;
            set
            {
                if (ValueEquality<float>.Same(threshold, value)) return;
                threshold = value; NotifyConfigurationChanged();
            }
        }

    }
}
