/*
 * Watch walks the given accessors and, through CellBuilder's visitor callback, adds one typed cell
 * per accessor that can invalidate, each holding its owner and a baseline read at that moment.
 * Diff then reads every cell again, and each change moves that cell's baseline and invalidates its
 * accessor. CellBuilder's target and declaringType are shared fields that are set only for the
 * length of one Watch call.
 */
using System;
using System.Collections.Generic;

namespace BelraLix
{
	// Tracks state fields and invalidates only the accessors whose current
	// values differ from the last recorded baseline.
	internal sealed class StateFieldCells
	{
		private abstract class Cell
		{
			public abstract void Diff();
		}

		private sealed class Cell<TOwner, TValue> : Cell
		{
			private readonly TOwner owner;
			private readonly StateAccessor<TOwner, TValue> accessor;
			private TValue baseline;

			public Cell(TOwner owner, StateAccessor<TOwner, TValue> accessor)
			{
				this.owner = owner;
				this.accessor = accessor;
				// The baseline is read here, so only changes made after Watch count as
				// differences.
				baseline = accessor.Get(owner);
			}

			public override void Diff()
			{
				var current = accessor.Get(owner);
				if (ValueEquality<TValue>.Same(baseline, current))
					return;
				// The baseline moves before Invalidate, so a second Diff with no new change
				// invalidates nothing.
				baseline = current;
				accessor.Invalidate(owner);
			}
		}

		private sealed class CellBuilder : IPropertyAccessorVisitor
		{
			public object target;
			public Type declaringType;
			private readonly List<Cell> cells;

			public CellBuilder(List<Cell> cells)
			{
				this.cells = cells;
			}

			public void Visit<TOwner, TValue>(IPropertyAccessor property, Func<TOwner, TValue> get, Action<TOwner, TValue> set, PropertyValueAdapter<TValue> values)
			{
				// A null declaringType accepts every owner type, so no accessor is filtered out.
				if (declaringType != null && typeof(TOwner) != declaringType)
					return;
				cells.Add(new Cell<TOwner, TValue>((TOwner)target, (StateAccessor<TOwner, TValue>)property));
			}
		}

		private readonly CellBuilder builder;
		private readonly List<Cell> cells = new List<Cell>();

		public StateFieldCells()
		{
			builder = new CellBuilder(cells);
		}

		public void Clear()
		{
			cells.Clear();
		}

		/// <summary>
		/// Cells are appended rather than replaced, so watching the same target twice without Clear
		/// tracks each accessor twice.
		/// </summary>
		public void Watch(object target, StateAccessor[] accessors, Type declaringType = null)
		{
			builder.target = target;
			builder.declaringType = declaringType;
			for (int i = 0; i < accessors.Length; i++)
			{
				var accessor = accessors[i];
				if (accessor.CanInvalidate)
					accessor.Visit(builder);
			}
			// Resetting target keeps the builder from holding the last watched object between
			// calls.
			builder.target = null;
		}

		public void Diff()
		{
			for (int i = 0; i < cells.Count; i++)
				cells[i].Diff();
		}
	}
}
