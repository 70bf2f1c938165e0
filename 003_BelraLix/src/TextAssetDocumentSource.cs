#nullable disable
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// A document whose bytes live in an editor-assigned <see cref="TextAsset"/>. Imported
    /// assets are addressable, dependency-tracked and processed by the asset pipeline;
    /// they are the right home for code, markdown and configuration that ships with the
    /// game. Mutation is unsupported — an asset is a read-only source.
    /// </summary>
    [Serializable]
    public sealed class TextAssetDocumentSource : DocumentSource, IStateOwnershipContainer, IStateMemberReplay,
        IStateAccessSource, IPropertySource, IStateCopyable
    {
        [SerializeField, StateProperty] private TextAsset asset;
        [SerializeField, StateProperty] private TextFileEncoding encoding;

        /// <summary>Stable identities of the generated cloneable members.</summary>
        public static class Members
        {
            public static readonly StateMember Asset = StateMember.Create<TextAssetDocumentSource>(1);
            public static readonly StateMember Encoding = StateMember.Create<TextAssetDocumentSource>(2);
        }

        public override bool IsEmpty => asset == null;

        public override IDisposable Load(ScanProfile profile, Action<Rope> onLoaded)
        {
            if (onLoaded == null) throw new ArgumentNullException(nameof(onLoaded));
            if (asset == null) throw new InvalidOperationException("TextAssetDocumentSource has no asset.");
            onLoaded(FileTextSource.FromBytes(asset.bytes, profile, encoding));
            return null;
        }

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;

        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot)
        {
            snapshot.value = this;
            snapshot.state_asset = asset;
            snapshot.state_encoding = encoding;
        }

        internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot)
        {
            asset = snapshot.state_asset;
            encoding = snapshot.state_encoding;
        }

        internal static bool __LS_ValueEquals(TextAssetDocumentSource previous, TextAssetDocumentSource current) =>
            ReferenceEquals(previous, current);

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public TextAsset Asset
        {
            get => asset;
            set => __LS_Set_asset(value);
        }

        private void __LS_Set_asset(TextAsset candidate)
        {
            if (ReferenceEquals(asset, candidate))
            {
                asset = candidate;
                return;
            }

            TextAsset previous = asset;
            asset = candidate;
            try
            {
                PublishStateChange(Members.Asset);
            }
            catch (Exception publishError)
            {
                asset = previous;
                try
                {
                    PublishStateChange(Members.Asset);
                }
                catch (Exception rollbackError)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.",
                        publishError, rollbackError);
                }

                throw;
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public TextFileEncoding Encoding
        {
            get => encoding;
            set => __LS_Set_encoding(value);
        }

        private void __LS_Set_encoding(TextFileEncoding candidate)
        {
            if (ValueEquality<TextFileEncoding>.Same(encoding, candidate))
            {
                encoding = candidate;
                return;
            }

            TextFileEncoding previous = encoding;
            encoding = candidate;
            try
            {
                PublishStateChange(Members.Encoding);
            }
            catch (Exception publishError)
            {
                encoding = previous;
                try
                {
                    PublishStateChange(Members.Encoding);
                }
                catch (Exception rollbackError)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.",
                        publishError, rollbackError);
                }

                throw;
            }
        }

        private void __LS_InitializeOwnedStateCore()
        {
            StateOwnership.Initialize(this);
        }

        private void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor)
        {
        }

        private void __LS_BindStateCollectionsCore()
        {
        }

        private void __LS_ValidateDeserializedStateCore()
        {
        }

        private bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            if (source is TextAssetDocumentSource other)
            {
                if (member == Members.Asset)
                {
                    __LS_Set_asset(other.asset);
                    return true;
                }

                if (member == Members.Encoding)
                {
                    __LS_Set_encoding(other.encoding);
                    return true;
                }
            }

            return false;
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor)
        {
            __LS_VisitOwnedStateCore(visitor);
        }

        bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source, StateMember member)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (!member.IsValid) throw new ArgumentException("A generated member token is required.", nameof(member));
            return __LS_ReplayStateMemberCore(source, member);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize()
        {
            __LS_ValidateDeserializedStateCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            TextAssetDocumentSource copy = __LS_CreateStateCopyCore();
            if (copy != null && copy.GetType() == GetType())
            {
                context.Register(this, copy);
                copy.__LS_CopyStateCore(this, context);
            }
            else
            {
                copy = (TextAssetDocumentSource)StateCopy.CopyByReflection(this, context);
            }

            copy.__LS_FinishStateCopyCore();
            return copy;
        }

        void IStateCopyable.CopyStateFrom(object source, StateCopyContext context)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (source.GetType() != GetType())
                throw new ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));
            __LS_ReplayStateCore(source, context);
        }

        private TextAssetDocumentSource __LS_CreateStateCopyCore() => new TextAssetDocumentSource();

        private void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            var other = (TextAssetDocumentSource)source;
            asset = other.asset;
            encoding = other.encoding;
        }

        private void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            var other = (TextAssetDocumentSource)source;
            __LS_Set_asset(other.asset);
            __LS_Set_encoding(other.encoding);
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        /// <summary>Reusable access descriptor metadata for the document asset.</summary>
        public static class StateAccess
        {
            public static readonly StateAccessor<TextAssetDocumentSource, TextAsset> Asset =
                new StateAccessor<TextAssetDocumentSource, TextAsset>(
                    TextAssetDocumentSource.Members.Asset,
                    "asset",
                    static (owner) => owner.asset,
                    static (owner, value) => owner.__LS_Set_asset(value),
                    null,
                    PropertyValueAdapters.Get<TextAsset>());
            /// <summary>Reusable access descriptor metadata for the import encoding.</summary>
            public static readonly StateAccessor<TextAssetDocumentSource, TextFileEncoding> Encoding =
                new StateAccessor<TextAssetDocumentSource, TextFileEncoding>(
                    TextAssetDocumentSource.Members.Encoding,
                    "encoding",
                    static (owner) => owner.encoding,
                    static (owner, value) => owner.__LS_Set_encoding(value),
                    null,
                    PropertyValueAdapters.Enum<TextFileEncoding>(
                        static (value) => (long)value,
                        static (value) => (TextFileEncoding)(int)value));

            private static readonly StateAccessor[] __lsOwnAccess = new StateAccessor[] { Asset, Encoding };
            public static readonly StateAccessor[] All = __lsOwnAccess;
            private static readonly StateAccessor[] __lsOwnMarked = StateAccessors.None;
            public static readonly StateAccessor[] Marked = __lsOwnMarked;
        }

        /// <summary>Type-safe property access table for generated inspectors and schemas.</summary>
        public static class PropertyAccess
        {
            public static readonly PropertyReader<TextAssetDocumentSource, bool> IsEmpty =
                new PropertyReader<TextAssetDocumentSource, bool>(
                    "IsEmpty", static (owner) => owner.IsEmpty);

            private static readonly IPropertyReader[] __lsOwnProperties = new IPropertyReader[]
            {
                StateAccess.Asset, StateAccess.Encoding, IsEmpty
            };

            public static readonly IPropertyReader[] __LS_Table = __lsOwnProperties;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot
        {
            internal TextAssetDocumentSource value;
            internal TextAsset state_asset;
            internal TextFileEncoding state_encoding;

            public bool StateEquals(TextAssetDocumentSource current)
            {
                if (current == null) return value == null;
                if (value == null) return false;
                if (!ReferenceEquals(value, current)) return false;
                if (!ReferenceEquals(state_asset, current.asset)) return false;
                if (!ValueEquality<TextFileEncoding>.Same(state_encoding, current.encoding)) return false;
                return true;
            }

            public bool StateEquals(in __LS_ValueSnapshot current)
            {
                if ((value == null) != (current.value == null)) return false;
                if (value == null) return true;
                if (!ReferenceEquals(value, current.value)) return false;
                if (!ReferenceEquals(state_asset, current.state_asset)) return false;
                if (!ValueEquality<TextFileEncoding>.Same(state_encoding, current.state_encoding)) return false;
                return true;
            }

            public TextAssetDocumentSource Restore()
            {
                if (value == null) return null;
                value.__LS_RestoreValueSnapshot(in this);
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
                state_asset = source.state_asset;
                state_encoding = source.state_encoding;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy
            : IStateCollectionElementSnapshot<TextAssetDocumentSource, __LS_ValueSnapshot>
        {
            public void Capture(TextAssetDocumentSource value, ref __LS_ValueSnapshot snapshot)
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
                destination.CopyFrom(in source);
            }

            public bool StateEquals(TextAssetDocumentSource value, in __LS_ValueSnapshot snapshot) =>
                snapshot.StateEquals(value);

            public bool SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) =>
                previous.StateEquals(in current);

            public bool SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) =>
                __LS_ValueEquals(previous.value, current.value);

            public TextAssetDocumentSource Restore(in __LS_ValueSnapshot snapshot) => snapshot.Restore();

            public TextAssetDocumentSource SnapshotValue(in __LS_ValueSnapshot snapshot) => snapshot.value;

            public bool ValuesEqual(TextAssetDocumentSource previous, TextAssetDocumentSource current) =>
                __LS_ValueEquals(previous, current);
        }
    }
}
