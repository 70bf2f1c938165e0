using System;

namespace BelraLix
{
    public sealed partial class FixedCommandTitle
    {
        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public string Text
        {
            get => text;
            set => __LS_Set_text(value);
        }

        private void __LS_Set_text(string candidate)
        {
            if (string.Equals(text, candidate, StringComparison.Ordinal)) { text = candidate; return; }
            var __lsPrevious = text;
            text = candidate;
            try { NotifyChanged(); } catch (Exception __lsFirst) { _ = text; text = __lsPrevious; try { NotifyChanged(); } catch (Exception __lsSecond) { throw new AggregateException("State transition failed and its rollback also failed.", __lsFirst, __lsSecond); } throw; }
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor) { }
    }
}
