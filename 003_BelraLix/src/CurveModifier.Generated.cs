// Generated half of CurveModifier, written in the forms BelraLix.StateCodeGen and BelraLix.UniText.ParamCodeGen give.
using System.CodeDom.Compiler;

namespace BelraLix
{
	public sealed partial class CurveModifier : IStateAccessSource, IPropertySource
	{
		public static class Members
		{
			public static readonly StateMember Height = StateMember.Create<CurveModifier>(1);
			public static readonly StateMember Curve = StateMember.Create<CurveModifier>(2);
			public static readonly StateMember Span = StateMember.Create<CurveModifier>(3);
		}

		public new static class StateAccess
		{
			public static readonly StateAccessor<CurveModifier, float> Height = new(Members.Height, nameof(height), owner => owner.height, (owner, value) => owner.Height = value, owner => owner.MarkMeshDirty(Members.Height), PropertyValueAdapters.Get<float>());
			public static readonly StateAccessor<CurveModifier, Ease> Curve = new(Members.Curve, nameof(curve), owner => owner.curve, (owner, value) => owner.Curve = value, owner => owner.MarkMeshDirty(Members.Curve), global::BelraLix.GeneratedPropertyValues.__Value_BelraLix_002eEase.Adapter);
			public static readonly StateAccessor<CurveModifier, CurveSpan> Span = new(Members.Span, nameof(span), owner => owner.span, (owner, value) => owner.Span = value, owner => owner.MarkMeshDirty(Members.Span), PropertyValueAdapters.Enum<CurveSpan>(value => (long)value, value => (CurveSpan)value));

			private static readonly StateAccessor[] __lsOwnAccess = { Height, Curve, Span };
			public static readonly StateAccessor[] All = StateArray.Concat(BaseModifier.StateAccess.All, __lsOwnAccess);
			public static readonly StateAccessor[] Marked = StateArray.Concat(BaseModifier.StateAccess.Marked, __lsOwnAccess);
		}

		public new static class PropertyAccess
		{
			private static readonly IPropertyReader[] __lsOwnProperties = { StateAccess.Height, StateAccess.Curve, StateAccess.Span };
			public static readonly IPropertyReader[] __LS_Table = StateArray.Concat(BaseModifier.PropertyAccess.__LS_Table, __lsOwnProperties);
		}

		StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
		StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;
		IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

		public static class Param
		{
			[GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<CurveModifier, float> Height = ParameterDescriptor.From(StateAccess.Height, 0);
			[GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptorSet All = new(typeof(CurveModifier), 1, null, Height);
		}

		[GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
		protected internal override ParameterDescriptorSet Descriptors => Param.All;

		[GeneratedCode("BelraLix.StateCodeGen", "1.0")]
		public float Height
		{
			get => height;
			set
			{
				if (ValueEquality<float>.Same(height, value)) return;
				height = value;
				MarkMeshDirty(Members.Height);
			}
		}

		[GeneratedCode("BelraLix.StateCodeGen", "1.0")]
		public Ease Curve
		{
			get => curve;
			set
			{
				if (value.StateEquals(in curve)) return;
				curve = value;
				MarkMeshDirty(Members.Curve);
			}
		}

		[GeneratedCode("BelraLix.StateCodeGen", "1.0")]
		public CurveSpan Span
		{
			get => span;
			set
			{
				if (span == value) return;
				span = value;
				MarkMeshDirty(Members.Span);
			}
		}
	}
}
