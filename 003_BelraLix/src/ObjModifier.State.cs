using System.CodeDom.Compiler;

namespace BelraLix
{
    public sealed partial class ObjModifier
    {
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public IObjProvider Provider
        {
            get => provider;
            set
            {
                if (ReferenceEquals(provider, value)) return;
                IObjProvider previous = provider;
                provider = value;
                ApplyProviderChange(previous, value);
            }
        }
    }
}
