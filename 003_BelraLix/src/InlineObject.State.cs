using System;
using System.CodeDom.Compiler;
using UnityEngine;

namespace BelraLix
{
    public partial class InlineObject
    {
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public RectTransform Source
        {
            get => this.source;
            set => this.__LS_Set_source(value);
        }

        void __LS_Set_source(RectTransform candidate)
        {
            if (ReferenceEquals(this.source, candidate))
            {
                this.source = candidate;
                return;
            }
            var previous = this.source;
            this.source = candidate;
            try
            {
                this.PublishStateChange(Members.Source);
            }
            catch
            {
                this.source = previous;
                throw;
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public InlineObjectMode Mode
        {
            get => this.mode;
            set => this.__LS_Set_mode(value);
        }

        void __LS_Set_mode(InlineObjectMode candidate)
        {
            if (ValueEquality<InlineObjectMode>.Same(this.mode, candidate))
            {
                this.mode = candidate;
                return;
            }
            var previous = this.mode;
            this.mode = candidate;
            try
            {
                this.PublishStateChange(Members.Mode);
            }
            catch
            {
                this.mode = previous;
                throw;
            }
        }

        protected override InlineMedia __LS_CreateStateCopyCore() { return new InlineObject(); }

        protected override void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            base.__LS_CopyStateCore(source, context);
            var value = (InlineObject)source;
            this.source = value.source;
            mode = value.mode;
        }

        public new static class Members
        {
            public static readonly StateMember Source = StateMember.Create<InlineObject>(1);
            public static readonly StateMember Mode = StateMember.Create<InlineObject>(2);
        }
    }
}
