using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using UnityEngine;

namespace BelraLix
{
	public sealed partial class TabularParseRule : IStateOwnershipContainer, IStateMemberReplay, IStateAccessSource, IPropertySource, IStateCopyable
	{
		public static class Members
		{
			public static readonly StateMember CaptionFormat = StateMember.Create<TabularParseRule>(1);
		}

		public static class StateAccess
		{
			public static readonly StateAccessor<TabularParseRule, string> CaptionFormat = new StateAccessor<TabularParseRule, string>(
				Members.CaptionFormat,
				nameof(captionFormat),
				__lsOwner => __lsOwner.captionFormat,
				(__lsOwner, __lsValue) => __lsOwner.__LS_Set_captionFormat(__lsValue),
				__lsOwner => __lsOwner.NotifyChanged(),
				PropertyValueAdapters.Get<string>());

			static readonly StateAccessor[] __lsOwnAccess =
			{
				CaptionFormat
			};
			public static readonly StateAccessor[] All = __lsOwnAccess;

			static readonly StateAccessor[] __lsOwnMarked = StateAccessors.None;
			public static readonly StateAccessor[] Marked = __lsOwnMarked;
		}

		public static class PropertyAccess
		{
			public static readonly PropertyReader<TabularParseRule, int> Priority =
				new PropertyReader<TabularParseRule, int>(nameof(Priority), owner => owner.Priority);
			public static readonly PropertyReader<TabularParseRule, string> SourceToken =
				new PropertyReader<TabularParseRule, string>(nameof(SourceToken), owner => owner.SourceToken);
			public static readonly PropertyReader<TabularParseRule, string> MarkupTriggers =
				new PropertyReader<TabularParseRule, string>(nameof(MarkupTriggers), owner => owner.MarkupTriggers);
			public static readonly PropertyReader<TabularParseRule, string> TypingTriggers =
				new PropertyReader<TabularParseRule, string>(nameof(TypingTriggers), owner => owner.TypingTriggers);
			public static readonly PropertyReader<TabularParseRule, char> EscapePrefix =
				new PropertyReader<TabularParseRule, char>(nameof(EscapePrefix), owner => owner.EscapePrefix);
			public static readonly PropertyReader<TabularParseRule, bool> ProvidesLiteralEscape =
				new PropertyReader<TabularParseRule, bool>(nameof(ProvidesLiteralEscape), owner => owner.ProvidesLiteralEscape);
			public static readonly PropertyReader<TabularParseRule, bool> CanWrap =
				new PropertyReader<TabularParseRule, bool>(nameof(CanWrap), owner => owner.CanWrap);
			public static readonly PropertyReader<TabularParseRule, bool> IsStandalone =
				new PropertyReader<TabularParseRule, bool>(nameof(IsStandalone), owner => owner.IsStandalone);
			public static readonly PropertyReader<TabularParseRule, string> Identity =
				new PropertyReader<TabularParseRule, string>(nameof(Identity), owner => owner.Identity);
			public static readonly PropertyReader<TabularParseRule, string> ScanTriggers =
				new PropertyReader<TabularParseRule, string>(nameof(ScanTriggers), owner => owner.ScanTriggers);
			public static readonly PropertyReader<TabularParseRule, RangeSourceId> RuntimeId =
				new PropertyReader<TabularParseRule, RangeSourceId>(nameof(RuntimeId), owner => owner.RuntimeId);
			public static readonly PropertyReader<TabularParseRule, TextSnapshot> Snapshot =
				new PropertyReader<TabularParseRule, TextSnapshot>(nameof(Snapshot), owner => owner.Snapshot);

			static readonly IPropertyReader[] __lsOwnProperties =
			{
				StateAccess.CaptionFormat,
				Priority,
				SourceToken,
				MarkupTriggers,
				TypingTriggers,
				EscapePrefix,
				ProvidesLiteralEscape,
				CanWrap,
				IsStandalone,
				Identity,
				ScanTriggers,
				RuntimeId,
				Snapshot
			};
			public static readonly IPropertyReader[] __LS_Table = __lsOwnProperties;
		}

		StateAccessor[] IStateAccessSource.StateAccessors { get { return StateAccess.All; } }
		StateAccessor[] IStateAccessSource.MarkedStateAccessors { get { return StateAccess.Marked; } }
		IPropertyReader[] IPropertySource.PropertyAccessors { get { return PropertyAccess.__LS_Table; } }

		[GeneratedCode("BelraLix.StateCodeGen", "1.0")]
		public string CaptionFormat
		{
			get { return captionFormat; }
			set { __LS_Set_captionFormat(value); }
		}

		void __LS_Set_captionFormat(string candidate)
		{
			if (string.Equals(captionFormat, candidate, StringComparison.Ordinal))
			{
				captionFormat = candidate;
				return;
			}

			string previous = captionFormat;
			captionFormat = candidate;
			try
			{
				NotifyChanged();
			}
			catch (Exception failure)
			{
				captionFormat = previous;
				try
				{
					NotifyChanged();
				}
				catch (Exception rollbackFailure)
				{
					throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure);
				}
				throw;
			}
		}

		internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot)
		{
			snapshot.value = this;
			snapshot.state_captionFormat = captionFormat;
		}

		internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot)
		{
			captionFormat = snapshot.state_captionFormat;
		}

		internal static bool __LS_ValueEquals(TabularParseRule previous, TabularParseRule current)
		{
			return (object)previous == current;
		}

		void __LS_InitializeOwnedStateCore()
		{
			StateOwnership.Initialize(this);
		}

		void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor)
		{
		}

		void __LS_BindStateCollectionsCore()
		{
		}

		void __LS_ValidateDeserializedStateCore()
		{
		}

		bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
		{
			TabularParseRule other = source as TabularParseRule;
			if (other != null && member == Members.CaptionFormat)
			{
				__LS_Set_captionFormat(other.captionFormat);
				return true;
			}
			return false;
		}

		void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor)
		{
			__LS_VisitOwnedStateCore(visitor);
		}

		bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source, StateMember member)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			if (!member.IsValid)
				throw new ArgumentException("A generated member token is required.", nameof(member));
			return __LS_ReplayStateMemberCore(source, member);
		}

		[GeneratedCode("BelraLix.StateCodeGen", "1.0")]
		void CaptureStateAfterDeserialize()
		{
			__LS_ValidateDeserializedStateCore();
			__LS_InitializeOwnedStateCore();
			__LS_BindStateCollectionsCore();
		}

		object IStateCopyable.CreateStateCopy(StateCopyContext context)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));
			TabularParseRule copy = __LS_CreateStateCopyCore();
			if (copy != null && copy.GetType() == GetType())
			{
				context.Register(this, copy);
				copy.__LS_CopyStateCore(this, context);
			}
			else
				copy = (TabularParseRule)StateCopy.CopyByReflection(this, context);
			copy.__LS_FinishStateCopyCore();
			return copy;
		}

		void IStateCopyable.CopyStateFrom(object source, StateCopyContext context)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			if (context == null)
				throw new ArgumentNullException(nameof(context));
			if (source.GetType() != GetType())
				throw new ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));
			__LS_ReplayStateCore(source, context);
		}

		TabularParseRule __LS_CreateStateCopyCore()
		{
			return new TabularParseRule();
		}

		void __LS_CopyStateCore(object source, StateCopyContext context)
		{
			TabularParseRule other = (TabularParseRule)source;
			captionFormat = other.captionFormat;
		}

		void __LS_ReplayStateCore(object source, StateCopyContext context)
		{
			TabularParseRule other = (TabularParseRule)source;
			__LS_Set_captionFormat(other.captionFormat);
		}

		void __LS_FinishStateCopyCore()
		{
			__LS_InitializeOwnedStateCore();
			__LS_BindStateCollectionsCore();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public struct __LS_ValueSnapshot
		{
			internal TabularParseRule value;
			internal string state_captionFormat;

			public bool StateEquals(TabularParseRule current)
			{
				if (current == null)
					return value == null;
				if (value == null)
					return false;
				if (value != current)
					return false;
				if (!string.Equals(state_captionFormat, current.captionFormat, StringComparison.Ordinal))
					return false;
				return true;
			}

			public bool StateEquals(in __LS_ValueSnapshot current)
			{
				if ((value == null) != (current.value == null))
					return false;
				if (value == null)
					return true;
				if (value != current.value)
					return false;
				if (!string.Equals(state_captionFormat, current.state_captionFormat, StringComparison.Ordinal))
					return false;
				return true;
			}

			public TabularParseRule Restore()
			{
				if (value == null)
					return null;
				value.__LS_RestoreValueSnapshot(this);
				value.__LS_BindStateCollectionsCore();
				return value;
			}

			public void CopyFrom(in __LS_ValueSnapshot source)
			{
				if (source.value == null)
				{
					this = default;
					return;
				}
				value = source.value;
				state_captionFormat = source.state_captionFormat;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<TabularParseRule, __LS_ValueSnapshot>
		{
			public void Capture(TabularParseRule value, ref __LS_ValueSnapshot snapshot)
			{
				if (value == null)
				{
					snapshot = default;
					return;
				}
				value.__LS_CaptureValueSnapshot(ref snapshot);
			}
			public void CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination)
			{
				destination.CopyFrom(source);
			}
			public bool StateEquals(TabularParseRule value, in __LS_ValueSnapshot snapshot)
			{
				__LS_ValueSnapshot current = snapshot;
				return current.StateEquals(value);
			}
			public bool SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
			{
				__LS_ValueSnapshot comparer = previous;
				return comparer.StateEquals(in current);
			}
			public bool SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
			{
				return TabularParseRule.__LS_ValueEquals(previous.value, current.value);
			}
			public TabularParseRule Restore(in __LS_ValueSnapshot snapshot)
			{
				__LS_ValueSnapshot current = snapshot;
				return current.Restore();
			}
			public TabularParseRule SnapshotValue(in __LS_ValueSnapshot snapshot)
			{
				return snapshot.value;
			}
			public bool ValuesEqual(TabularParseRule previous, TabularParseRule current)
			{
				return TabularParseRule.__LS_ValueEquals(previous, current);
			}
			void IStateCollectionElementSnapshot<TabularParseRule, __LS_ValueSnapshot>.CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination)
			{
				CopySnapshot(source, ref destination);
			}
			bool IStateCollectionElementSnapshot<TabularParseRule, __LS_ValueSnapshot>.StateEquals(TabularParseRule value, in __LS_ValueSnapshot snapshot)
			{
				return StateEquals(value, snapshot);
			}
			bool IStateCollectionElementSnapshot<TabularParseRule, __LS_ValueSnapshot>.SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
			{
				return SnapshotEquals(previous, current);
			}
			bool IStateCollectionElementSnapshot<TabularParseRule, __LS_ValueSnapshot>.SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
			{
				return SnapshotValuesEqual(previous, current);
			}
			TabularParseRule IStateCollectionElementSnapshot<TabularParseRule, __LS_ValueSnapshot>.Restore(in __LS_ValueSnapshot snapshot)
			{
				return Restore(snapshot);
			}
			TabularParseRule IStateCollectionElementSnapshot<TabularParseRule, __LS_ValueSnapshot>.SnapshotValue(in __LS_ValueSnapshot snapshot)
			{
				return SnapshotValue(snapshot);
			}
		}
	}
}
