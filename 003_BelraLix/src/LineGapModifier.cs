using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using UnityEngine;

namespace BelraLix
{
	/// <summary>Modifier that applies a vertical gap after line ends in text ranges.</summary>
	[Serializable, TypeGroup("Layout", 3), TypeDescription("Opens vertical space between lines at the end of each range."), GenerateParameters]
	public class LineGapModifier : BaseModifier, IStateOwnershipContainer, IStateMemberReplay, IStateAccessSource, IPropertySource
	{
		[Tooltip("Space opened at the end of each range, in pixels or as % / em of the font size. Negative pulls the lines together.")]
		[SerializeField, Parameter, Essential, Unit("px|%|em")] 
		[StateProperty(nameof(MarkLayoutDirty))] private UnitValue gap;

		private PooledList<GapEntry> gaps;
		private OrderedEventHandler<LineHeightContext> lineHeightCallback;

		protected override void OnEnable()
		{
			this.gaps ??= new PooledList<GapEntry>(4);
			PooledList.FakeClear(this.gaps);

			this.lineHeightCallback ??= this.OnCalculateLineHeight;
			this.uniText.TextProcessor.OnCalculateLineHeight.Subscribe(this.lineHeightCallback, 0);
		}

		protected override void OnDisable()
		{
			this.uniText.TextProcessor.OnCalculateLineHeight.Unsubscribe(this.lineHeightCallback);
		}

		protected override void OnDestroy()
		{
			if (this.gaps != null) PooledList.Return(this.gaps);
		}

		protected override void BeforeApply()
		{
			if (this.gaps != null) PooledList.FakeClear(this.gaps);
		}

		protected override void OnApply(in RangeApplyContext context)
		{
			var spacing = Param.Gap.Resolve(this, in context);
			var end = context.Segment.Range.End;

			if (spacing.value != 0 && end > 0)
			{
				PooledList.Add(this.gaps, new GapEntry { end = end, value = spacing });
			}
		}

		private void OnCalculateLineHeight(ref LineHeightContext context)
		{
			if (this.gaps == null) return;

			for (var j = 0; j < this.gaps.Count; j++)
			{
				var lastCluster = this.gaps[j].end - 1;

				if (lastCluster >= context.startCluster && lastCluster < context.endCluster)
				{
					this.uniText.TextProcessor.AddLineGap(context.lineIndex, this.Resolve(this.gaps[j].value, context.fontSize));
				}
			}
		}

	/// <summary>converts a unit value to pixels, using the font size in effect</summary>
		private float Resolve(UnitValue value, float fontSize)
		{
			return value.unit switch
			{
				UnitKind.Percent => value.value / 100f * fontSize,
				UnitKind.Em => value.value * fontSize,
				_ => value.value * uniText.FontSizeScale
			};
		}

		StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;

		StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

		IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

		protected internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot)
		{
			snapshot.value = this;
			snapshot.state_gap = this.gap;
		}

		protected internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot)
		{
			this.gap = snapshot.state_gap;
		}

		internal static bool __LS_ValueEquals(LineGapModifier previous, LineGapModifier current) =>
			ReferenceEquals(previous, current);

		[GeneratedCode("BelraLix.StateCodeGen", "1.0")] public UnitValue Gap
		{
			get => this.gap;
			set => this.__LS_Set_gap(value);
		}
		private void __LS_Set_gap(UnitValue candidate)
		{
			if (ValueEquality<UnitValue>.Same(this.gap, candidate))
			{
				this.gap = candidate;
				return;
			}
			var previous = this.gap;
			this.gap = candidate;
			try
			{
				this.MarkLayoutDirty(Members.Gap);
			}
			catch (Exception error)
			{
				var _ = this.gap;
				this.gap = previous;
				try
				{
					this.MarkLayoutDirty(Members.Gap);
				}
				catch (Exception rollbackError)
				{
					throw new AggregateException("State transition failed and its rollback also failed.", error, rollbackError);
				}
				throw;
			}
		}

		protected virtual void __LS_InitializeOwnedStateCore() => BelraLix.StateOwnership.Initialize((IStateOwnershipContainer)this);
		protected virtual void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor)
		{
		}

		protected virtual void __LS_BindStateCollectionsCore()
		{
		}

		protected virtual void __LS_ValidateDeserializedStateCore()
		{
		}

		protected virtual bool __LS_ReplayStateMemberCore(IStateMemberReplay source,
			StateMember member)
		{
			if (source is LineGapModifier typed && member == Members.Gap)
			{
				this.__LS_Set_gap(typed.gap);
				return true;
			}
			return false;
		}

		void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor) =>
			this.__LS_VisitOwnedStateCore(visitor);

		bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source,
			StateMember member)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));
			if (!member.IsValid) throw new ArgumentException("A generated member token is required.", nameof(member));
			return this.__LS_ReplayStateMemberCore(source, member);
		}

		[GeneratedCode("BelraLix.StateCodeGen", "1.0")] protected void CaptureStateAfterDeserialize()
		{
			this.__LS_ValidateDeserializedStateCore();
			this.__LS_InitializeOwnedStateCore();
			this.__LS_BindStateCollectionsCore();
		}

		protected override BaseModifier __LS_CreateStateCopyCore() =>
			new LineGapModifier();
		protected override void __LS_CopyStateCore(object source,
			StateCopyContext context)
		{
			base.__LS_CopyStateCore(source, context);
			var typed = (LineGapModifier)source;
			this.gap = typed.gap;
		}

		protected override void __LS_ReplayStateCore(object source,
			StateCopyContext context)
		{
			base.__LS_ReplayStateCore(source, context);
			var typed = (LineGapModifier)source;
			this.__LS_Set_gap(typed.gap);
		}

		protected override void __LS_FinishStateCopyCore()
		{
			base.__LS_FinishStateCopyCore();
			this.__LS_InitializeOwnedStateCore();
			this.__LS_BindStateCollectionsCore();
		}
		public static class Members
		{
			public static readonly StateMember Gap = StateMember.Create<LineGapModifier>(1);
		}
		public static class StateAccess
		{
			public static readonly StateAccessor<LineGapModifier, UnitValue> Gap = new(Members.Gap, nameof(gap), owner => owner.gap, (owner, value) => owner.__LS_Set_gap(value), owner => owner.MarkLayoutDirty(Members.Gap), BelraLix.GeneratedPropertyValues.__Value_BelraLix_002eUnitValue.Adapter);
			private static readonly StateAccessor[] __lsOwnAccess = { Gap };
			public static readonly StateAccessor[] All = __lsOwnAccess;
			private static readonly StateAccessor[] __lsOwnMarked = { Gap };
			public static readonly StateAccessor[] Marked = __lsOwnMarked;
		}
		public static class PropertyAccess
		{
			public static readonly PropertyReader<LineGapModifier, bool> IsInitialized = new(nameof(IsInitialized), owner => owner.IsInitialized);
			private static readonly IPropertyReader[] __lsOwnProperties = { StateAccess.Gap, IsInitialized };
			public static readonly IPropertyReader[] __LS_Table = __lsOwnProperties;
		}
		/// <summary>Owned state boundary snapshot generated by the BelraLix state code generator.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public struct __LS_ValueSnapshot
		{
			internal LineGapModifier value;
			internal UnitValue state_gap;
			public bool StateEquals(LineGapModifier current)
			{
				if (current == null) return value == null;
				if (value == null) return false;
				if (!ReferenceEquals(value, current)) return false;
				if (!ValueEquality<UnitValue>.Same(state_gap, current.gap)) return false;
				return true;
			}
			
			public bool StateEquals(in __LS_ValueSnapshot current)
			{
				if ((value == null) != (current.value == null)) return false;
				if (value == null) return true;
				if (!ReferenceEquals(value, current.value)) return false;
				if (!ValueEquality<UnitValue>.Same(state_gap, current.state_gap)) return false;
				return true;
			}
			
			public LineGapModifier Restore()
			{
				if (value == null) return null;
				value.__LS_RestoreValueSnapshot(in this);
				value.__LS_BindStateCollectionsCore();
				return value;
			}
			
			public void CopyFrom(in __LS_ValueSnapshot source)
			{
				if (source.value == null) { this = default; return; }
				value = source.value;
				state_gap = source.state_gap;
			}
			
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<LineGapModifier, __LS_ValueSnapshot>
		{
			public void Capture(LineGapModifier value, ref __LS_ValueSnapshot snapshot)
			{
				if (value == null) { snapshot = default; return; }
				value.__LS_CaptureValueSnapshot(ref snapshot);
			}
			
			public void CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination)
			{
				destination.CopyFrom(in source);
			}
			
			public bool StateEquals(LineGapModifier value, in __LS_ValueSnapshot snapshot)
			{
				var current = snapshot;
				return current.StateEquals(value);
			}
			
			public bool SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
			{
				var left = previous;
				return left.StateEquals(in current);
			}
			
			public bool SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
			{
				return __LS_ValueEquals(previous.value, current.value);
			}
			
			public LineGapModifier Restore(in __LS_ValueSnapshot snapshot)
			{
				var value = snapshot;
				return value.Restore();
			}
			
			public LineGapModifier SnapshotValue(in __LS_ValueSnapshot snapshot)
			{
				return snapshot.value;
			}
			
			public bool ValuesEqual(LineGapModifier previous, LineGapModifier current)
			{
				return __LS_ValueEquals(previous, current);
			}
			
			void IStateCollectionElementSnapshot<LineGapModifier, __LS_ValueSnapshot>.CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination) => CopySnapshot(in source, ref destination);
			bool IStateCollectionElementSnapshot<LineGapModifier, __LS_ValueSnapshot>.StateEquals(LineGapModifier value, in __LS_ValueSnapshot snapshot) => StateEquals(value, in snapshot);
			bool IStateCollectionElementSnapshot<LineGapModifier, __LS_ValueSnapshot>.SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) => SnapshotEquals(in previous, in current);
			bool IStateCollectionElementSnapshot<LineGapModifier, __LS_ValueSnapshot>.SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) => SnapshotValuesEqual(in previous, in current);
			LineGapModifier IStateCollectionElementSnapshot<LineGapModifier, __LS_ValueSnapshot>.Restore(in __LS_ValueSnapshot snapshot) => Restore(in snapshot);
			LineGapModifier IStateCollectionElementSnapshot<LineGapModifier, __LS_ValueSnapshot>.SnapshotValue(in __LS_ValueSnapshot snapshot) => SnapshotValue(in snapshot);
		}
		public static class Param
		{
			[GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<LineGapModifier, UnitValue> Gap = ParameterDescriptor.From<LineGapModifier, UnitValue>(StateAccess.Gap, 0, null);
			[GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptorSet All = new(typeof(LineGapModifier), 1, null, new ParameterDescriptor[] { Gap });
		}

		[GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] protected internal override ParameterDescriptorSet Descriptors => Param.All;
		public LineGapModifier()
		{
		}

		private struct GapEntry
		{
			public int end;
			public UnitValue value;
		}
	}
}
