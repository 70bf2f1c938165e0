/*
 * Resolves dotted paths to managed properties on an object graph and binds them for reading,
 * writing and interpolation. A PropertyPath keeps the root and the chain of parent readers, and
 * recomputes the owning object from the root whenever Owner is read. Collect walks an
 * IPropertySource tree depth-first to list every reachable property path. Bind goes through the
 * accessor's visitor to build a typed Binding. CreateState then gives a State that blends from the
 * current value toward a target and can later fall back to its baseline.
 */
using System;
using System.Collections.Generic;

namespace BelraLix
{
	/// <summary>
	/// Resolved route to one managed property.
	/// </summary>
	public sealed class PropertyPath
	{
		/// <summary>
		/// Starting object from which the parent readers are replayed, in order, to reach the
		/// property's owner.
		/// </summary>
		readonly object root;
		readonly IPropertyReader[] parents;

		public IPropertyAccessor Accessor { get; }
		public string Path { get; }
		public Type ValueType => Accessor.ValueType;

		private PropertyPath(
			object root,
			IPropertyReader[] parents,
			IPropertyAccessor accessor,
			string path)
		{
			this.root = root;
			this.parents = parents;
			Accessor = accessor;
			Path = path;
		}

		/// <summary>
		/// Walks from root through each parent reader, so the result follows later changes along
		/// the chain. With no parents the root itself is the owner.
		/// </summary>
		public object Owner
		{
			get
			{
				var owner = root;
				foreach (var parent in parents)
					owner = parent.ReadObject(owner);
				return owner;
			}
		}

		/// <summary>
		/// An invalid id selects the root itself. Otherwise the root must be an IPropertyGraph, and
		/// the first collected node with a matching id supplies its Owner. Null is returned when
		/// there is no graph or no match.
		/// </summary>
		public static object FindNode(object root, StateNodeId id)
		{
			if (!id.IsValid)
				return root;
			if (!(root is IPropertyGraph graph))
				return null;

			var nodes = new List<PropertyNode>();
			graph.CollectPropertyNodes(nodes);
			return FindNode(nodes, id);
		}

		public static object FindNode(IReadOnlyList<PropertyNode> nodes, StateNodeId id)
		{
			foreach (var node in nodes)
				if (node.Id == id)
					return node.Owner;
			return null;
		}

		/// <summary>
		/// Returns null for a null or empty path, or when the resolution fails.
		/// </summary>
		public static PropertyPath Resolve(object root, string path)
		{
			if (string.IsNullOrEmpty(path))
				return null;

			var parents = new List<IPropertyReader>();
			if (!PropertyAccessors.TryResolve(root, path, parents, true, out _, out var reader))
				return null;
			// Rebuilds the canonical path from reader names, so parents "a", "b" and reader "c"
			// give "a.b.c".
			var parts = new string[parents.Count + 1];
			for (int i = 0; i < parents.Count; i++)
				parts[i] = parents[i].Name;
			parts[parents.Count] = reader.Name;
			return new PropertyPath(
				root,
				parents.ToArray(),
				(IPropertyAccessor)reader,
				string.Join(".", parts));
		}

		public static void Collect(object root, List<PropertyPath> paths)
			=> Collect(
				root,
				root,
				string.Empty,
				paths,
				new List<object>(),
				new List<IPropertyReader>(),
				new HashSet<string>(StringComparer.Ordinal));

		/// <summary>
		/// Depth-first walk. The ancestors list holds the owners on the current branch, and the
		/// collected set holds every path already emitted.
		/// </summary>
		static void Collect(
			object root,
			object owner,
			string prefix,
			List<PropertyPath> paths,
			List<object> ancestors,
			List<IPropertyReader> parents,
			HashSet<string> collected)
		{
			if (!(owner is IPropertySource source))
				return;
			// An owner already on the current branch means a cycle, so that branch stops here.
			foreach (var ancestor in ancestors)
				if (ancestor == owner)
					return;

			ancestors.Add(owner);
			// Snapshot of the chain. The shared parents list is changed by the recursion below,
			// while the paths created here must keep this level's chain.
			var branchParents = parents.ToArray();
			var accessors = source.PropertyAccessors;
			// Walks backwards, so when two accessors give the same path the later one in the array
			// is kept.
			for (int i = accessors.Length - 1; i >= 0; i--)
			{
				var accessor = accessors[i];
				string path = prefix + accessor.Name;
				if (!collected.Add(path))
					continue;
				if (accessor is IPropertyAccessor value)
				paths.Add(new PropertyPath(root, branchParents, value, path));
			}

			// Recurses only into reference-typed children that Find returns for their own name,
			// which gives one descent per name.
			for (int i = accessors.Length - 1; i >= 0; i--)
			{
				var child = accessors[i];
				if (!ReferenceEquals(PropertyAccessors.Find(accessors, child.Name), child))
					continue;
				if (child.ValueType.IsValueType)
					continue;
					var childOwner = child.ReadObject(owner);
					parents.Add(child);
					Collect(root, childOwner, prefix + child.Name + ".", paths, ancestors, parents, collected);
					parents.RemoveAt(parents.Count - 1);
			}
			ancestors.RemoveAt(ancestors.Count - 1);
		}

		public PropertyBinding Bind()
		{
			var builder = new Builder(this);
			Accessor.Visit(builder);
			return builder.Binding;
		}

		sealed class Builder : IPropertyAccessorVisitor
		{
			readonly PropertyPath path;
			public PropertyBinding Binding;

			public Builder(PropertyPath path)
				=> this.path = path;

			public void Visit<TOwner, TValue>(
				IPropertyAccessor property,
				Func<TOwner, TValue> get,
				Action<TOwner, TValue> set,
				PropertyValueAdapter<TValue> values)
				=> Binding = new Binding<TOwner, TValue>(path, get, set, values);
		}

		sealed class Binding<TOwner, TValue> : PropertyBinding
		{
			readonly TOwner owner;
			readonly Func<TOwner, TValue> get;
			readonly Action<TOwner, TValue> set;
			readonly PropertyValueAdapter<TValue> values;

			public override Type ValueType => typeof(TValue);

			public Binding(
				PropertyPath path,
				Func<TOwner, TValue> get,
				Action<TOwner, TValue> set,
				PropertyValueAdapter<TValue> values)
			{
				// Owner is resolved once here. Later changes along the parent chain do not move an
				// existing binding.
				owner = (TOwner)path.Owner;
				this.get = get;
				this.set = set;
				this.values = values;
			}

			public override PropertyValue Capture() => values.Write(get(owner));
			public override void Write(PropertyValue value) => set(owner, values.Read(value));
			public override PropertyState CreateState() => new State(this);
			public override PropertyState CreateState(PropertyValue start)
				=> new State(this, values.Read(start));

			/// <summary>
			/// Blends between from and to through the adapter's Lerp. Baseline is the value that
			/// Release and Restore go back to.
			/// </summary>
			sealed class State : PropertyState
			{
				readonly Binding<TOwner, TValue> binding;
				TValue baseline;
				TValue from;
				TValue to;
				TValue current;
				bool written;

				public State(Binding<TOwner, TValue> binding)
				{
					this.binding = binding;
					baseline = from = current = to = Read();
				}

				public State(Binding<TOwner, TValue> binding, TValue start)
				{
					this.binding = binding;
					baseline = from = current = to = start;
				}

				TValue Read() => binding.get(binding.owner);

				void Write(TValue value)
				{
					binding.set(binding.owner, value);
					current = value;
					written = true;
				}

				static bool Same(TValue a, TValue b)
					=> ValueEquality<TValue>.Same(a, b);

				public override bool Retarget(PropertyValue value)
					=> Retarget(binding.values.Read(value));

				public override bool Release()
					=> Retarget(baseline);

				/// <summary>
				/// Starts the new blend from the value last written. With baseline 0, Retarget(10)
				/// and Apply(0.5) under a linear Lerp, current becomes 5, and Retarget(20) then
				/// blends from 5 to 20. Returns false when the target is unchanged.
				/// </summary>
				bool Retarget(TValue value)
				{
					if (Same(to, value))
						return false;
					from = current;
					to = value;
					return true;
				}

				public override void Apply(float factor)
				{
					var value = binding.values.Lerp(from, to, factor);
					// Skips the setter when the blended value equals the last written one, but the
					// first Apply always writes.
					if (written && Same(current, value))
						return;
					Write(value);
				}

				public override void Restore() => Write(baseline);

				/// <summary>
				/// Works only when the state rests on its baseline. If the live property has since
				/// changed by other means, that value becomes the new baseline and target.
				/// </summary>
				public override void Rebase()
				{
					if (!Same(current, baseline) ||
						!Same(to, baseline))
						return;

					var actual = Read();
					if (Same(actual, baseline))
						return;

					current = from = to = baseline = actual;
				}
			}
		}
	}

	public abstract class PropertyBinding
	{
		public abstract Type ValueType { get; }
		public abstract PropertyValue Capture();
		public abstract void Write(PropertyValue value);
		public abstract PropertyState CreateState();
		public abstract PropertyState CreateState(PropertyValue start);
	}

	public abstract class PropertyState
	{
		public abstract bool Retarget(PropertyValue value);
		public abstract bool Release();
		public abstract void Apply(float factor);
		public abstract void Restore();
		public abstract void Rebase();
	}

}
