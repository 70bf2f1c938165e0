// Generated half of GlyphParamModifier, written in the forms BelraLix.StateCodeGen and BelraLix.UniText.ParamCodeGen
// give a state base class without state members of its own.
#pragma warning disable
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;

namespace BelraLix
{
    public abstract partial class GlyphParamModifier<TParams>
    {
        public new static class StateAccess
        {
            public static readonly StateAccessor[] All = BaseModifier.StateAccess.All;
            public static readonly StateAccessor[] Marked = BaseModifier.StateAccess.Marked;
        }

        public new static class PropertyAccess
        {
            public static readonly IPropertyReader[] __LS_Table = BaseModifier.PropertyAccess.__LS_Table;
        }

        public static class Param
        {
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptorSet All = new ParameterDescriptorSet(typeof(GlyphParamModifier<TParams>), 0, null);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot
        {
            internal GlyphParamModifier<TParams> value;

            public bool StateEquals(GlyphParamModifier<TParams> current) => ReferenceEquals(value, current);

            public bool StateEquals(in __LS_ValueSnapshot current) => ReferenceEquals(value, current.value);

            public void CopyFrom(in __LS_ValueSnapshot source) => value = source.value;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot) => snapshot.value = this;

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot) { }
    }
}
#pragma warning restore
