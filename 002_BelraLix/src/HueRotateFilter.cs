/*
 * Stores a hue rotation angle in degrees, converts it into a colour matrix built from its cosine
 * and sine, and exposes that angle to the BelraLix state system. Writes from the Degrees property,
 * the shared accessor, member replay and CopyStateFrom all go through __LS_Set_degrees, which
 * publishes each real change and undoes it if publishing throws. Value snapshots pair an instance
 * with its captured angle, so collections can compare and restore it without allocating.
 * CreateStateCopy makes a new filter, copies the angle directly, and finishes with ownership
 * initialization and binding.
 */
using UnityEngine;
using UnityEngine.Scripting;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System;
using BelraLix;

namespace BelraLix
{
  /// <summary>Rotates every hue by an angle in degrees.</summary>
  [Serializable]
  [global::BelraLix.TypeDescription("Rotates every hue by an angle in degrees.")]
  public sealed class HueRotateFilter : global::BelraLix.ColorFilter, global::BelraLix.IStateOwnershipContainer, global::BelraLix.IStateMemberReplay, global::BelraLix.IStateAccessSource, global::BelraLix.IPropertySource, global::BelraLix.IStateCopyable
  {
/// <summary>
    /// Provides generated access to HueRotateFilter state members.
    /// </summary>
    public static class Members
    {
      /// <summary>
      /// Member token for degrees; replay matches against it, and it accompanies every published
      /// degrees change.
      /// </summary>
      public static readonly global::BelraLix.StateMember Degrees = global::BelraLix.StateMember.Create<global::BelraLix.HueRotateFilter>(1);
    }
    /// <summary>
    /// Provides generated shared state access for HueRotateFilter.
    /// </summary>
    public static class StateAccess
    {
      /// <summary>
      /// The getter reads the field; the setter routes through __LS_Set_degrees, so writes through
      /// the accessor get change publication and rollback.
      /// </summary>
      [global::BelraLix.Animatable]
      public static readonly global::BelraLix.StateAccessor<global::BelraLix.HueRotateFilter, System.Single> Degrees = new global::BelraLix.StateAccessor<global::BelraLix.HueRotateFilter, System.Single>(global::BelraLix.HueRotateFilter.Members.Degrees, "degrees", static __lsOwner => __lsOwner.degrees, static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_degrees(__lsValue), null, global::BelraLix.PropertyValueAdapters.Get<System.Single>());
      /// <summary>
      /// Degrees is the sole accessor, so both All and the property table contain exactly one
      /// element.
      /// </summary>
      private static readonly global::BelraLix.StateAccessor[] __lsOwnAccess = ((global::BelraLix.StateAccessor[])[Degrees]);
      public static readonly global::BelraLix.StateAccessor[] All = __lsOwnAccess;
    }
    global::BelraLix.StateAccessor[] global::BelraLix.IStateAccessSource.StateAccessors => HueRotateFilter.StateAccess.All;
    global::BelraLix.StateAccessor[] global::BelraLix.IStateAccessSource.MarkedStateAccessors => StateAccessors.None;
    /// <summary>
    /// Provides generated shared binary property readers for HueRotateFilter.
    /// </summary>
    public static class PropertyAccess
    {
      /// <summary>
      /// Reuses the state accessor as the property reader, keeping one definition of how degrees is
      /// read.
      /// </summary>
      private static readonly global::BelraLix.IPropertyReader[] __lsOwnProperties = ((global::BelraLix.IPropertyReader[])[HueRotateFilter.StateAccess.Degrees]);
      public static readonly global::BelraLix.IPropertyReader[] __LS_Table = __lsOwnProperties;
    }
    global::BelraLix.IPropertyReader[] global::BelraLix.IPropertySource.PropertyAccessors => HueRotateFilter.PropertyAccess.__LS_Table;
    /// <summary>
    /// Captures one consistent state value without allocating.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public struct __LS_ValueSnapshot
    {
      /// <summary>
      /// Source instance; null means the snapshot is empty.
      /// </summary>
      internal global::BelraLix.HueRotateFilter value;
      internal System.Single state_degrees;
      /// <summary>
      /// True when current is the exact instance captured and its degrees still equals the stored
      /// angle; a null current matches only an empty snapshot. A snapshot taken at 30 no longer
      /// matches once Degrees becomes 45.
      /// </summary>
      public bool StateEquals(global::BelraLix.HueRotateFilter current)
      {
        if (current is null)
          return value is null;
        if (value is null)
          return false;
        if ((object)value != current)
          return false;
        if (!state_degrees.Equals(current.degrees))
        {
          return false;
        }
        return true;
      }
      /// <summary>
      /// Empty matches empty; otherwise both the instance and the angle must match.
      /// </summary>
      public bool StateEquals(in global::BelraLix.HueRotateFilter.__LS_ValueSnapshot current)
      {
        if ((value is null) != (current.value is null))
          return false;
        if (value is null)
          return true;
        if ((object)value != current.value)
          return false;
        if (!state_degrees.Equals(current.state_degrees))
        {
          return false;
        }
        return true;
      }

      /// <summary>
      /// Writes the stored angle straight back into the field without publishing, runs binding and
      /// returns the captured instance, or null if the snapshot is empty.
      /// </summary>
      public global::BelraLix.HueRotateFilter Restore()
      {
        if (value is null)
          return null;
        value.__LS_RestoreValueSnapshot(this);
        value.__LS_BindStateCollectionsCore();
        return value;
      }

      /// <summary>
      /// Resets to default when the source is empty, so no angle survives beside a null instance.
      /// </summary>
      public void CopyFrom(in global::BelraLix.HueRotateFilter.__LS_ValueSnapshot source)
      {
        if (source.value is null)
        {
          this = default;
          return;
        }
        value = source.value;
        state_degrees = source.state_degrees;
      }
    }

    /// <summary>
    /// Provides a reusable allocation-free snapshot strategy for collection elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public readonly struct __LS_ValueSnapshotStrategy : global::BelraLix.IStateCollectionElementSnapshot<global::BelraLix.HueRotateFilter, global::BelraLix.HueRotateFilter.__LS_ValueSnapshot>
    {
      /// <summary>
      /// A null filter is captured as an empty snapshot.
      /// </summary>
      public void Capture(global::BelraLix.HueRotateFilter value, ref global::BelraLix.HueRotateFilter.__LS_ValueSnapshot snapshot)
      {
        if (value is null)
        {
          snapshot = default;
          return;
        }
        value.__LS_CaptureValueSnapshot(ref snapshot);
      }

      public void CopySnapshot(
        in global::BelraLix.HueRotateFilter.__LS_ValueSnapshot source,
        ref global::BelraLix.HueRotateFilter.__LS_ValueSnapshot destination) =>
        destination.CopyFrom(source);

      public bool StateEquals(global::BelraLix.HueRotateFilter value, in global::BelraLix.HueRotateFilter.__LS_ValueSnapshot snapshot) =>
        snapshot.StateEquals(value);

      public bool SnapshotEquals(
        in global::BelraLix.HueRotateFilter.__LS_ValueSnapshot previous,
        in global::BelraLix.HueRotateFilter.__LS_ValueSnapshot current) =>
        previous.StateEquals(current);

      /// <summary>
      /// Uses instance identity only; the captured angles play no part.
      /// </summary>
      public bool SnapshotValuesEqual(
        in global::BelraLix.HueRotateFilter.__LS_ValueSnapshot previous,
        in global::BelraLix.HueRotateFilter.__LS_ValueSnapshot current) =>
        __LS_ValueEquals(previous.value, current.value);

      public global::BelraLix.HueRotateFilter Restore(in global::BelraLix.HueRotateFilter.__LS_ValueSnapshot snapshot) =>
        snapshot.Restore();

      public global::BelraLix.HueRotateFilter SnapshotValue(in global::BelraLix.HueRotateFilter.__LS_ValueSnapshot snapshot) =>
        snapshot.value;

      public bool ValuesEqual(
        global::BelraLix.HueRotateFilter previous,
        global::BelraLix.HueRotateFilter current) =>
        __LS_ValueEquals(previous, current);

      /// <summary>
      /// Explicit interface members forward to the public methods through a local copy of this
      /// struct.
      /// </summary>
      void IStateCollectionElementSnapshot<global::BelraLix.HueRotateFilter, global::BelraLix.HueRotateFilter.__LS_ValueSnapshot>.CopySnapshot(in global::BelraLix.HueRotateFilter.__LS_ValueSnapshot source, ref global::BelraLix.HueRotateFilter.__LS_ValueSnapshot destination)
      {
        global::BelraLix.HueRotateFilter.__LS_ValueSnapshotStrategy self = this;
        self.CopySnapshot(in source, ref destination);
      }

      bool IStateCollectionElementSnapshot<global::BelraLix.HueRotateFilter, global::BelraLix.HueRotateFilter.__LS_ValueSnapshot>.StateEquals(global::BelraLix.HueRotateFilter value, in global::BelraLix.HueRotateFilter.__LS_ValueSnapshot snapshot)
      {
        global::BelraLix.HueRotateFilter.__LS_ValueSnapshotStrategy self = this;
        return self.StateEquals(value, in snapshot);
      }

      bool IStateCollectionElementSnapshot<global::BelraLix.HueRotateFilter, global::BelraLix.HueRotateFilter.__LS_ValueSnapshot>.SnapshotEquals(in global::BelraLix.HueRotateFilter.__LS_ValueSnapshot previous, in global::BelraLix.HueRotateFilter.__LS_ValueSnapshot current)
      {
        global::BelraLix.HueRotateFilter.__LS_ValueSnapshotStrategy self = this;
        return self.SnapshotEquals(in previous, in current);
      }

      bool IStateCollectionElementSnapshot<global::BelraLix.HueRotateFilter, global::BelraLix.HueRotateFilter.__LS_ValueSnapshot>.SnapshotValuesEqual(in global::BelraLix.HueRotateFilter.__LS_ValueSnapshot previous, in global::BelraLix.HueRotateFilter.__LS_ValueSnapshot current)
      {
        global::BelraLix.HueRotateFilter.__LS_ValueSnapshotStrategy self = this;
        return self.SnapshotValuesEqual(in previous, in current);
      }

      global::BelraLix.HueRotateFilter IStateCollectionElementSnapshot<global::BelraLix.HueRotateFilter, global::BelraLix.HueRotateFilter.__LS_ValueSnapshot>.Restore(in global::BelraLix.HueRotateFilter.__LS_ValueSnapshot snapshot)
      {
        global::BelraLix.HueRotateFilter.__LS_ValueSnapshotStrategy self = this;
        return self.Restore(in snapshot);
      }

      global::BelraLix.HueRotateFilter IStateCollectionElementSnapshot<global::BelraLix.HueRotateFilter, global::BelraLix.HueRotateFilter.__LS_ValueSnapshot>.SnapshotValue(in global::BelraLix.HueRotateFilter.__LS_ValueSnapshot snapshot)
      {
        global::BelraLix.HueRotateFilter.__LS_ValueSnapshotStrategy self = this;
        return self.SnapshotValue(in snapshot);
      }
    }

    /// <summary>
    /// Records the instance alongside its angle; StateEquals later rejects snapshots of any other
    /// instance.
    /// </summary>
    internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot)
    {
      snapshot.value = this;
      snapshot.state_degrees = this.degrees;
    }

    internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot)
    {
      this.degrees = snapshot.state_degrees;
    }

    /// <summary>
    /// Reference identity: filters with equal angles still count as different values.
    /// </summary>
    internal static bool __LS_ValueEquals(global::BelraLix.HueRotateFilter previous, global::BelraLix.HueRotateFilter current) =>
      ReferenceEquals(previous, current);

    /// <summary>
    /// Range bounds the inspector control only; code can store any float, and since cos and sin are
    /// periodic, 270 yields the same matrix as -90. The default of 0 yields the identity pattern
    /// traced in ToMatrix.
    /// </summary>
    [SerializeField]
    [global::BelraLix.StateField]
    [global::BelraLix.Animatable]
    [Range(-180f, 180f)]
    private float degrees;

    public float Degrees
    {
      get => degrees;
      set => SetDegreesState(value);
    }

    private void SetDegreesState(float candidate)
    {
      __LS_Set_degrees(candidate);
    }

    /// <summary>
    /// An equal value (Equals treats 0 and -0, and NaN and NaN, as equal) is stored without
    /// publishing; a new value is stored first and then published.
    /// </summary>
    private void __LS_Set_degrees(float candidate)
    {
      if (degrees.Equals(candidate))
      {
        degrees = candidate;
        return;
      }

      float previous = degrees;
      degrees = candidate;
      try
      {
        PublishStateChange(Members.Degrees);
      }
      catch (Exception exception)
      {
        _ = degrees;
        // On a publish failure the old angle is restored and published again, so observers see the
        // revert, and the original exception is then rethrown.
        degrees = previous;
        try
        {
          PublishStateChange(Members.Degrees);
        }
        catch (Exception rollbackException)
        {
          // Raised only when the rollback publication also throws; it carries the original failure
          // first and the rollback failure second.
          throw new AggregateException(
            "State transition failed and its rollback also failed.",
            exception,
            rollbackException);
        }

        throw;
      }
    }

    /// <summary>
    /// Registers this instance with StateOwnership; it runs after deserialization and after
    /// copying.
    /// </summary>
    private void __LS_InitializeOwnedStateCore()
    {
      global::BelraLix.StateOwnership.Initialize(this);
    }

    /// <summary>
    /// There is no owned state to visit: degrees is a value-type field and the core method is
    /// empty.
    /// </summary>
    void global::BelraLix.IStateOwnershipContainer.VisitOwnedState(global::BelraLix.IStateOwnershipVisitor visitor)
    {
      __LS_VisitOwnedStateCore(visitor);
    }

    private void __LS_VisitOwnedStateCore(global::BelraLix.IStateOwnershipVisitor visitor)
    {
    }

    private void __LS_BindStateCollectionsCore()
    {
    }

    private void __LS_ValidateDeserializedStateCore()
    {
    }

    /// <summary>
    /// A null source or an invalid token throws; a source of another type, or a valid token for
    /// another member, returns false.
    /// </summary>
    bool global::BelraLix.IStateMemberReplay.ReplayStateMember(
      global::BelraLix.IStateMemberReplay source,
      global::BelraLix.StateMember member)
    {
      if (source is null)
        throw new System.ArgumentNullException(nameof(source));
      if (!member.IsValid)
        throw new System.ArgumentException("A generated member token is required.", nameof(member));
      return __LS_ReplayStateMemberCore(source, member);
    }

    private bool __LS_ReplayStateMemberCore(
      global::BelraLix.IStateMemberReplay source,
      global::BelraLix.StateMember member)
    {
      if (source is not global::BelraLix.HueRotateFilter typedSource)
        return false;

      // Applies the source angle through __LS_Set_degrees, so replay publishes like a normal
      // write.
      if (member == Members.Degrees)
      {
        __LS_Set_degrees(typedSource.degrees);
        return true;
      }

      return false;
    }

    /// <summary>
    /// The order is validate, initialize ownership, bind; only the middle step has a body here.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
    private void CaptureStateAfterDeserialize()
    {
      __LS_ValidateDeserializedStateCore();
      __LS_InitializeOwnedStateCore();
      __LS_BindStateCollectionsCore();
    }

    /// <summary>
    /// Registers the original and its new copy in the context before copying the angle, without
    /// publishing. It falls back to StateCopy.CopyByReflection only if the created copy is null or
    /// of another runtime type.
    /// </summary>
    object global::BelraLix.IStateCopyable.CreateStateCopy(global::BelraLix.StateCopyContext context)
    {
      if (context is null)
        throw new System.ArgumentNullException(nameof(context));

      global::BelraLix.HueRotateFilter copy = __LS_CreateStateCopyCore();
      if (copy is not null && copy.GetType() == GetType())
      {
        context.Register(this, copy);
        copy.__LS_CopyStateCore(this, context);
      }
      else
      {
        copy = (global::BelraLix.HueRotateFilter)global::BelraLix.StateCopy.CopyByReflection(this, context);
      }

      // Both copy paths finish with ownership initialization and binding on the copy.
      copy.__LS_FinishStateCopyCore();
      return copy;
    }

    /// <summary>
    /// Replays into this existing filter through the publishing setter; the source must match the
    /// runtime type exactly.
    /// </summary>
    void global::BelraLix.IStateCopyable.CopyStateFrom(object source, global::BelraLix.StateCopyContext context)
    {
      if (source is null)
        throw new System.ArgumentNullException(nameof(source));
      if (context is null)
        throw new System.ArgumentNullException(nameof(context));
      if (source.GetType() != GetType())
        throw new System.ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));

      __LS_ReplayStateCore(source, context);
    }

    private global::BelraLix.HueRotateFilter __LS_CreateStateCopyCore()
    {
      return new global::BelraLix.HueRotateFilter();
    }

    /// <summary>
    /// Copies the field without publishing, while the copy is still being built inside
    /// CreateStateCopy.
    /// </summary>
    private void __LS_CopyStateCore(object source, global::BelraLix.StateCopyContext context)
    {
      global::BelraLix.HueRotateFilter typedSource = (global::BelraLix.HueRotateFilter)source;
      degrees = typedSource.degrees;
    }

    private void __LS_ReplayStateCore(object source, global::BelraLix.StateCopyContext context)
    {
      global::BelraLix.HueRotateFilter typedSource = (global::BelraLix.HueRotateFilter)source;
      __LS_Set_degrees(typedSource.degrees);
    }

    private void __LS_FinishStateCopyCore()
    {
      __LS_InitializeOwnedStateCore();
      __LS_BindStateCollectionsCore();
    }

    /// <inheritdoc/>
    public override ColorMatrix ToMatrix()
    {
      // Converts degrees to radians once and evaluates cos and sin a single time for all nine
      // coefficients.
      float angle = degrees * Mathf.Deg2Rad, cos = Mathf.Cos(angle), sin = Mathf.Sin(angle);
      // Each coefficient is a constant plus cos and sin terms, and the constants in every vector
      // are 0.2126, 0.7152 and 0.0722, which sum to 1. At 0 degrees (cos 1, sin 0) the first
      // vector is (0.2126 + 0.7874, 0.7152 - 0.7152, 0.0722 - 0.0722, 0) = (1, 0, 0, 0), and the
      // others reduce to (0, 1, 0, 0) and (0, 0, 1, 0). At 180 degrees the first vector is about
      // (-0.5748, 1.4304, 0.1444, 0).
      return new ColorMatrix(new Vector4(0.2126f + cos * 0.7874f - sin * 0.2126f, 0.7152f - cos * 0.7152f - sin * 0.7152f, 0.0722f - cos * 0.0722f + sin * 0.9278f, 0f),
        new Vector4(0.2126f - cos * 0.2126f + sin * 0.143f, 0.7152f + cos * 0.2848f + sin * 0.14f, 0.0722f - cos * 0.0722f - sin * 0.283f, 0f),
        new Vector4(0.2126f - cos * 0.2126f - sin * 0.7874f, 0.7152f - cos * 0.7152f + sin * 0.7152f, 0.0722f + cos * 0.9278f + sin * 0.0722f, 0f));
    }
  }
}
