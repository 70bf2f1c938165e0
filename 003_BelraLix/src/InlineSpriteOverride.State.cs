using System.CodeDom.Compiler;

namespace BelraLix
{
    public sealed partial class InlineSpriteOverride
    {
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public SpriteColorRef Color
        {
            get => color;
            set
            {
                if (ValueEquality<SpriteColorRef>.Same(color, value)) return;
                color = value;
                PublishStateChange(Members.Color);
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public InheritBool PreserveAspect
        {
            get => preserveAspect;
            set
            {
                if (preserveAspect == value) return;
                preserveAspect = value;
                PublishStateChange(Members.PreserveAspect);
            }
        }

        public new static class Members
        {
            public static readonly StateMember Color = StateMember.Create<InlineSpriteOverride>(1);
            public static readonly StateMember PreserveAspect = StateMember.Create<InlineSpriteOverride>(2);
        }
    }
}
