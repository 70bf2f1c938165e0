/*
 * Defines comparable state member tokens and change records. It replays one member from a source
 * graph onto the single matching owner in a parallel target graph, and it resolves dotted property
 * paths through owners that declare their accessors. StateGraphReplay counts candidate targets
 * across nested graphs and item lists, and it replays only when exactly one is found.
 * PropertyAccessors searches each owner for the longest declared name, steps into that value, and
 * continues with the remaining path.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BelraLix
{
    /// <summary>Generated globally unique state member identity.</summary>
    public readonly struct StateMember : IEquatable<StateMember>
    {
        /// <summary>
        /// Together with localId this forms the identity. Two types can reuse the same local ids
        /// without colliding.
        /// </summary>
        readonly RuntimeTypeHandle declaringType;
        readonly ushort localId;

        StateMember(RuntimeTypeHandle declaringType, ushort localId)
        {
            this.declaringType = declaringType;
            this.localId = localId;
        }

        public static StateMember Create<TDeclaring>(ushort localId)
            => new StateMember(typeof(TDeclaring).TypeHandle, localId);
        /// <summary>
        /// The default value is invalid, and so is any token with localId 0. SetInstance in the
        /// settings file uses such an invalid member for Reset changes.
        /// </summary>
        public bool IsValid => !declaringType.Equals(default) && localId != 0;
        public bool Equals(StateMember other) => declaringType.Equals(other.declaringType) && localId == other.localId;
        public override bool Equals(object obj) => obj is StateMember member && Equals(member);
        public override int GetHashCode() => HashCode.Combine(declaringType, localId);
        public static bool operator ==(StateMember left, StateMember right) => left.Equals(right);
        public static bool operator !=(StateMember left, StateMember right) => !left.Equals(right);
    }
    public readonly struct StateChange
    {
        /// <summary>
        /// Kind defaults to Value, and both indexes default to -1 when not given.
        /// </summary>
        public StateChange(StateMember member, StateChangeKind kind = StateChangeKind.Value, int index = -1, int destinationIndex = -1)
        { Member = member; Kind = kind; Index = index; DestinationIndex = destinationIndex; }
        public StateMember Member { get; }
        public StateChangeKind Kind { get; }
        public int Index { get; }
        public int DestinationIndex { get; }
    }

    //Replays one generated member from a source graph onto the single
    //matching target owner.
    public static class StateGraphReplay
    {
        /// <summary>
        /// FindStateGraphTargets reports how many targets match. A count of zero or more than one
        /// returns false without replaying. Because of the short-circuit, targetReplay is
        /// dereferenced only when the count is exactly one.
        /// </summary>
        public static bool TryReplay(IStateLinkGraph targetRoot, IStateLinkGraph sourceRoot, IStateChangeSource source, StateMember member)
        {
            if (targetRoot == null) throw new ArgumentNullException(nameof(targetRoot));
            if (sourceRoot == null) throw new ArgumentNullException(nameof(sourceRoot));
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (!member.IsValid) throw new ArgumentException("A generated member token is required.", nameof(member));
            if (source is not IStateMemberReplay sourceReplay) return false;
            IStateMemberReplay targetReplay = null;
            return targetRoot.FindStateGraphTargets(sourceRoot, source, ref targetReplay) == 1
                && targetReplay.ReplayStateMember(sourceReplay, member);
        }
        /// <summary>
        /// Passes the source list first to FindItemTargets, which takes sources before targets, the
        /// reverse of this method's own parameter order.
        /// </summary>
        public static bool TryReplayItems<T>(IReadOnlyList<T> targets, IReadOnlyList<T> sources, IStateChangeSource source, StateMember member)
            where T : class
        {
            if (targets == null) throw new ArgumentNullException(nameof(targets));
            if (sources == null) throw new ArgumentNullException(nameof(sources));
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (!member.IsValid) throw new ArgumentException("A generated member token is required.", nameof(member));
            if (source is not IStateMemberReplay sourceReplay) return false;
            IStateMemberReplay targetReplay = null;
            return FindItemTargets(sources, targets, source, ref targetReplay) == 1
                && targetReplay.ReplayStateMember(sourceReplay, member);
        }

        /// <summary>
        /// Source items that implement IStateIdentity match every target of the same runtime type
        /// with the same identity, at any position. Other items pair by index only. For example,
        /// with sources [a, b] and targets [x], a is checked against x and b is skipped. The counts
        /// add up, so two identity matches give 2 and TryReplay refuses to replay.
        /// </summary>
        public static int FindItemTargets<T>(IReadOnlyList<T> sourceItems, IReadOnlyList<T> targetItems, IStateChangeSource source, ref IStateMemberReplay target) where T : class
        {
            if (sourceItems == null || targetItems == null) return 0;
            var found = 0;
            for (int i = 0; i < sourceItems.Count; i++)
            {
                T sourceItem = sourceItems[i];
                if (sourceItem == null) continue;
                if (sourceItem is IStateIdentity identity)
                {
                    for (int j = 0; j < targetItems.Count; j++)
                    {
                        T targetItem = targetItems[j];
                        if (targetItem != null && targetItem.GetType() == sourceItem.GetType() && identity.SameStateIdentity(targetItem))
                            found += FindTarget(sourceItem, targetItem, source, ref target);
                    }
                }
                else if (i < targetItems.Count) found += FindTarget(sourceItem, targetItems[i], source, ref target);
            }
            return found;
        }
        /// <summary>
        /// Nested graphs are searched before the leaf test, so a graph item is never counted
        /// directly. A leaf counts only when it is by reference the object that raised the change.
        /// </summary>
        static int FindTarget(object sourceItem, object targetItem, IStateChangeSource source, ref IStateMemberReplay target)
        {
            if (targetItem == null || targetItem.GetType() != sourceItem.GetType()) return 0;
            if (sourceItem is IStateLinkGraph sourceGraph && targetItem is IStateLinkGraph targetGraph)
                return targetGraph.FindStateGraphTargets(sourceGraph, source, ref target);
            if (sourceItem == source && sourceItem is IStateMemberReplay && targetItem is IStateMemberReplay targetReplay)
            { target = targetReplay; return 1; }
            return 0;
        }
    }
    /// <summary>
    /// Wraps a typed getter and setter. The constructor rejects a null name, either delegate, or a
    /// null value adapter.
    /// </summary>
    public sealed class PropertyAccessor<TOwner, TValue> : IPropertyAccessor, IPropertyReader, IPropertyReader<TOwner, TValue>
    {
        readonly Func<TOwner, TValue> get;
        readonly Action<TOwner, TValue> set;
        public string Name { get; }
        public string PropertyName => Name;
        public Type OwnerType => typeof(TOwner);
        public Type ValueType => typeof(TValue);
        public PropertyValueAdapter<TValue> Values { get; }
        IPropertyValueAdapter IPropertyAccessor.Values => Values;
        public PropertyAccessor(string name, Func<TOwner, TValue> get, Action<TOwner, TValue> set, PropertyValueAdapter<TValue> values)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            this.get = get ?? throw new ArgumentNullException(nameof(get));
            this.set = set ?? throw new ArgumentNullException(nameof(set));
            Values = values ?? throw new ArgumentNullException(nameof(values));
        }
        public TValue Get(TOwner owner) => get(owner);
        public void Set(TOwner owner, TValue value) => set(owner, value);
        /// <summary>
        /// Casts the untyped owner to TOwner, so passing an owner of the wrong type throws
        /// InvalidCastException.
        /// </summary>
        public object ReadObject(object owner) => get((TOwner)owner);
        /// <summary>
        /// Hands the raw delegates to the visitor, so the visitor can call them without going
        /// through this wrapper.
        /// </summary>
        public void Visit(IPropertyAccessorVisitor visitor) => visitor.Visit(this, get, set, Values);
    }
    public static class PropertyAccessors
    {
        /// <summary>
        /// Shared empty array for owners that declare no properties.
        /// </summary>
        public static readonly IPropertyReader[] None = Array.Empty<IPropertyReader>();
        public static IPropertyReader Find(IPropertyReader[] properties, string name)
            => name == null ? null : Find(properties, name.AsSpan());
        /// <summary>
        /// Scans from the end, so the last declared accessor wins. A match on Name anywhere in the
        /// array takes priority over any PropertyName match.
        /// </summary>
        internal static IPropertyReader Find(IPropertyReader[] properties, ReadOnlySpan<char> name)
        {
            for (int i = properties.Length - 1; i >= 0; i--)
                if (name.SequenceEqual(properties[i].Name.AsSpan())) return properties[i];
            //Then match by PropertyName, the public spelling.
            for (int i = properties.Length - 1; i >= 0; i--)
                if (name.SequenceEqual(properties[i].PropertyName.AsSpan())) return properties[i];
            return null;
        }
        /// <summary>Reads the value at a generated property path, starting from root.</summary>
        public static object Read(object root, string path)
        {
            // Read never asks for a writable leaf, so reader-only accessors can be read here.
            if (root == null) throw new ArgumentNullException(nameof(root));
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("Property path is empty.", nameof(path));
            return TryResolve(root, path, null, false, out object owner, out IPropertyReader final)
                ? final.ReadObject(owner)
                : throw new InvalidOperationException($"Cannot resolve generated property path '{path}' on {root.GetType().FullName}.");
        }
        /// <summary>
        /// At each owner it first tries the whole remaining path as one accessor name, so a name
        /// may itself contain dots. Otherwise it looks for the longest dotted prefix. For
        /// "style.font.size", it tries "style.font" and then "style", reads that value, and
        /// continues with "font.size". When parents is given, each accessor stepped through is
        /// added in order. The method fails once the current owner is not an IPropertySource, for
        /// example when a step read null.
        /// </summary>
        internal static bool TryResolve(object root, string path, System.Collections.Generic.List<IPropertyReader> parents,
            bool writable, out object owner, out IPropertyReader leaf)
        {
            owner = root; leaf = null;
            if (string.IsNullOrEmpty(path)) return false;
            ReadOnlySpan<char> rest = path.AsSpan();
            while (owner is IPropertySource source)
            {
                leaf = Find(source.PropertyAccessors, rest);
                // In writable mode a reader-only leaf fails instead of being returned.
                if (leaf != null) return !writable || leaf is IPropertyAccessor;
                int split = rest.LastIndexOf('.');
                //No accessor names the whole rest: try the longest declared
                //prefix, stepping outward one segment at a time.
                IPropertyReader accessor = null;
                while (split > 0)
                {
                    accessor = Find(source.PropertyAccessors, rest.Slice(0, split));
                    // In writable mode, value-type intermediates are skipped. ReadObject would box
                    // a copy, and writing into that copy would never reach the parent.
                    if (accessor != null && (!writable || !accessor.ValueType.IsValueType)) break;
                    split = rest[..split].LastIndexOf('.');
                }
                // Also fails on a leading '.', where the only split found is at index 0.
                if (split <= 0) return false;
                parents?.Add(accessor);
                owner = accessor.ReadObject(owner);
                rest = rest[(split + 1)..];
            }
            return false;
        }

        //"_label" -> "Label" (the conventional public spelling of a field).
        internal static string PublicName(string field)
        {
            string trimmed = field.TrimStart('_');
            return trimmed.Length == 0 ? "Value" : char.ToUpperInvariant(trimmed[0]) + trimmed.Substring(1);
        }
    }
    /// <summary>One entry in the authoring tree: a stable identity, the owner
    /// that holds it, and the label it draws with.</summary>
    public readonly struct PropertyNode
    {
        public readonly StateNodeId Id;
        public readonly object Owner;    //the object that holds this entry
        public readonly string Label;
        public readonly int Depth;
        public PropertyNode(StateNodeId id, object owner, string label, int depth = 1)
        {
            // An invalid id forces Depth to 0 whatever was passed, so new PropertyNode(invalidId,
            // owner, "x", 3) has depth 0.
            Id = id; Owner = owner; Label = label; Depth = id.IsValid ? depth : 0;
        }
    }
}
