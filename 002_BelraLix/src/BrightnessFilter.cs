/*
 * Holds one brightness factor, turns it into a diagonal colour matrix, and connects that factor to
 * the BelraLix state machinery. Writes through the Amount property, the shared accessor, member
 * replay and CopyStateFrom all go through __LS_Set_amount, which publishes the change and undoes
 * it if publishing throws. Snapshots pair the instance with its amount, so a collection can later
 * compare or restore it without allocating. Restoring a snapshot writes the field directly,
 * without publishing. CreateStateCopy builds a fresh instance, registers it with the copy context,
 * copies the field, and then runs the same ownership and binding steps that follow
 * deserialization.
 */
using UnityEngine;
using UnityEngine.Scripting;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System;
using BelraLix;

namespace BelraLix
{
  /// <summary>Multiplies brightness; 0 is black, above 1 brightens.</summary>
  [Serializable]
  [global::BelraLix.TypeDescription("Multiplies brightness; 0 is black, above 1 brightens.")]
  public sealed class BrightnessFilter : global::BelraLix.ColorFilter, global::BelraLix.IStateOwnershipContainer, global::BelraLix.IStateMemberReplay, global::BelraLix.IStateAccessSource, global::BelraLix.IPropertySource, global::BelraLix.IStateCopyable
  {
/// <summary>
    /// Provides generated access to BrightnessFilter state members.
    /// </summary>
    public static class Members
    {
      /// <summary>
      /// Token that identifies the amount member; replay compares incoming tokens against it, and
      /// every published amount change carries it.
      /// </summary>
      public static readonly global::BelraLix.StateMember Amount = global::BelraLix.StateMember.Create<global::BelraLix.BrightnessFilter>(1);
    }
    /// <summary>
    /// Provides generated shared state access for BrightnessFilter.
    /// </summary>
    public static class StateAccess
    {
      /// <summary>
      /// Reads the field directly but writes through __LS_Set_amount, so a value set through this
      /// accessor is published and rolled back on failure, just like one set through the Amount
      /// property.
      /// </summary>
      [global::BelraLix.Animatable]
      public static readonly global::BelraLix.StateAccessor<global::BelraLix.BrightnessFilter, System.Single> Amount = new global::BelraLix.StateAccessor<global::BelraLix.BrightnessFilter, System.Single>(global::BelraLix.BrightnessFilter.Members.Amount, "amount", static __lsOwner => __lsOwner.amount, static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_amount(__lsValue), null, global::BelraLix.PropertyValueAdapters.Get<System.Single>());
      /// <summary>
      /// Amount is the only accessor, so All and the property table below each hold a single entry.
      /// </summary>
      private static readonly global::BelraLix.StateAccessor[] __lsOwnAccess = ((global::BelraLix.StateAccessor[])[Amount]);
      public static readonly global::BelraLix.StateAccessor[] All = __lsOwnAccess;
    }
    global::BelraLix.StateAccessor[] global::BelraLix.IStateAccessSource.StateAccessors => BrightnessFilter.StateAccess.All;
    global::BelraLix.StateAccessor[] global::BelraLix.IStateAccessSource.MarkedStateAccessors => StateAccessors.None;
    /// <summary>
    /// Provides generated shared binary property readers for BrightnessFilter.
    /// </summary>
    public static class PropertyAccess
    {
      /// <summary>
      /// The same accessor object also serves as the binary property reader, so reading and writing
      /// share one definition of the member.
      /// </summary>
      private static readonly global::BelraLix.IPropertyReader[] __lsOwnProperties = ((global::BelraLix.IPropertyReader[])[BrightnessFilter.StateAccess.Amount]);
      public static readonly global::BelraLix.IPropertyReader[] __LS_Table = __lsOwnProperties;
    }
    global::BelraLix.IPropertyReader[] global::BelraLix.IPropertySource.PropertyAccessors => BrightnessFilter.PropertyAccess.__LS_Table;
    /// <summary>
    /// Captures one consistent state value without allocating.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public struct __LS_ValueSnapshot
    {
      /// <summary>
      /// The instance the snapshot was taken from; null marks an empty snapshot, and each method
      /// below handles that case first.
      /// </summary>
      internal global::BelraLix.BrightnessFilter value;
      internal System.Single state_amount;
      /// <summary>
      /// Equal only when the snapshot refers to this very instance and its stored amount still
      /// matches the live field; a null current matches only an empty snapshot. For example, a
      /// snapshot holding amount 1 returns false once Amount has been set to 1.5.
      /// </summary>
      public bool StateEquals(global::BelraLix.BrightnessFilter current)
      {
        if (current is null)
          return value is null;
        if (value is null)
          return false;
        if ((object)value != current)
          return false;
        if (!state_amount.Equals(current.amount))
        {
          return false;
        }
        return true;
      }
      /// <summary>
      /// Two empty snapshots are equal; otherwise both must point at the same instance and hold
      /// equal amounts, so snapshots of two distinct filters never compare equal, even with
      /// identical values.
      /// </summary>
      public bool StateEquals(in global::BelraLix.BrightnessFilter.__LS_ValueSnapshot current)
      {
        if ((value is null) != (current.value is null))
          return false;
        if (value is null)
          return true;
        if ((object)value != current.value)
          return false;
        if (!state_amount.Equals(current.state_amount))
        {
          return false;
        }
        return true;
      }

      /// <summary>
      /// Puts the captured amount back into the field without calling PublishStateChange, runs the
      /// binding step and returns the same instance; an empty snapshot yields null.
      /// </summary>
      public global::BelraLix.BrightnessFilter Restore()
      {
        if (value is null)
          return null;
        value.__LS_RestoreValueSnapshot(this);
        value.__LS_BindStateCollectionsCore();
        return value;
      }

      /// <summary>
      /// An empty source clears this snapshot entirely rather than leaving a stale amount beside a
      /// null instance.
      /// </summary>
      public void CopyFrom(in global::BelraLix.BrightnessFilter.__LS_ValueSnapshot source)
      {
        if (source.value is null)
        {
          this = default;
          return;
        }
        value = source.value;
        state_amount = source.state_amount;
      }
    }

    /// <summary>
    /// Provides a reusable allocation-free snapshot strategy for collection elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public readonly struct __LS_ValueSnapshotStrategy : global::BelraLix.IStateCollectionElementSnapshot<global::BelraLix.BrightnessFilter, global::BelraLix.BrightnessFilter.__LS_ValueSnapshot>
    {
      /// <summary>
      /// A null element produces an empty snapshot; otherwise the filter fills in both its
      /// reference and its current amount.
      /// </summary>
      public void Capture(global::BelraLix.BrightnessFilter value, ref global::BelraLix.BrightnessFilter.__LS_ValueSnapshot snapshot)
      {
        if (value is null)
        {
          snapshot = default;
          return;
        }
        value.__LS_CaptureValueSnapshot(ref snapshot);
      }

      public void CopySnapshot(
        in global::BelraLix.BrightnessFilter.__LS_ValueSnapshot source,
        ref global::BelraLix.BrightnessFilter.__LS_ValueSnapshot destination) =>
        destination.CopyFrom(source);

      public bool StateEquals(global::BelraLix.BrightnessFilter value, in global::BelraLix.BrightnessFilter.__LS_ValueSnapshot snapshot) =>
        snapshot.StateEquals(value);

      public bool SnapshotEquals(
        in global::BelraLix.BrightnessFilter.__LS_ValueSnapshot previous,
        in global::BelraLix.BrightnessFilter.__LS_ValueSnapshot current) =>
        previous.StateEquals(current);

      /// <summary>
      /// Compares only which instances the snapshots hold, by reference, and ignores the captured
      /// amounts.
      /// </summary>
      public bool SnapshotValuesEqual(
        in global::BelraLix.BrightnessFilter.__LS_ValueSnapshot previous,
        in global::BelraLix.BrightnessFilter.__LS_ValueSnapshot current) =>
        __LS_ValueEquals(previous.value, current.value);

      public global::BelraLix.BrightnessFilter Restore(in global::BelraLix.BrightnessFilter.__LS_ValueSnapshot snapshot) =>
        snapshot.Restore();

      public global::BelraLix.BrightnessFilter SnapshotValue(in global::BelraLix.BrightnessFilter.__LS_ValueSnapshot snapshot) =>
        snapshot.value;

      public bool ValuesEqual(
        global::BelraLix.BrightnessFilter previous,
        global::BelraLix.BrightnessFilter current) =>
        __LS_ValueEquals(previous, current);

      /// <summary>
      /// Each explicit interface member copies this struct into a local and forwards to the public
      /// method of the same name.
      /// </summary>
      void IStateCollectionElementSnapshot<global::BelraLix.BrightnessFilter, global::BelraLix.BrightnessFilter.__LS_ValueSnapshot>.CopySnapshot(in global::BelraLix.BrightnessFilter.__LS_ValueSnapshot source, ref global::BelraLix.BrightnessFilter.__LS_ValueSnapshot destination)
      {
        global::BelraLix.BrightnessFilter.__LS_ValueSnapshotStrategy self = this;
        self.CopySnapshot(in source, ref destination);
      }

      bool IStateCollectionElementSnapshot<global::BelraLix.BrightnessFilter, global::BelraLix.BrightnessFilter.__LS_ValueSnapshot>.StateEquals(global::BelraLix.BrightnessFilter value, in global::BelraLix.BrightnessFilter.__LS_ValueSnapshot snapshot)
      {
        global::BelraLix.BrightnessFilter.__LS_ValueSnapshotStrategy self = this;
        return self.StateEquals(value, in snapshot);
      }

      bool IStateCollectionElementSnapshot<global::BelraLix.BrightnessFilter, global::BelraLix.BrightnessFilter.__LS_ValueSnapshot>.SnapshotEquals(in global::BelraLix.BrightnessFilter.__LS_ValueSnapshot previous, in global::BelraLix.BrightnessFilter.__LS_ValueSnapshot current)
      {
        global::BelraLix.BrightnessFilter.__LS_ValueSnapshotStrategy self = this;
        return self.SnapshotEquals(in previous, in current);
      }

      bool IStateCollectionElementSnapshot<global::BelraLix.BrightnessFilter, global::BelraLix.BrightnessFilter.__LS_ValueSnapshot>.SnapshotValuesEqual(in global::BelraLix.BrightnessFilter.__LS_ValueSnapshot previous, in global::BelraLix.BrightnessFilter.__LS_ValueSnapshot current)
      {
        global::BelraLix.BrightnessFilter.__LS_ValueSnapshotStrategy self = this;
        return self.SnapshotValuesEqual(in previous, in current);
      }

      global::BelraLix.BrightnessFilter IStateCollectionElementSnapshot<global::BelraLix.BrightnessFilter, global::BelraLix.BrightnessFilter.__LS_ValueSnapshot>.Restore(in global::BelraLix.BrightnessFilter.__LS_ValueSnapshot snapshot)
      {
        global::BelraLix.BrightnessFilter.__LS_ValueSnapshotStrategy self = this;
        return self.Restore(in snapshot);
      }

      global::BelraLix.BrightnessFilter IStateCollectionElementSnapshot<global::BelraLix.BrightnessFilter, global::BelraLix.BrightnessFilter.__LS_ValueSnapshot>.SnapshotValue(in global::BelraLix.BrightnessFilter.__LS_ValueSnapshot snapshot)
      {
        global::BelraLix.BrightnessFilter.__LS_ValueSnapshotStrategy self = this;
        return self.SnapshotValue(in snapshot);
      }
    }

    /// <summary>
    /// Fills both snapshot fields; StateEquals relies on the stored reference to reject comparisons
    /// against other filters.
    /// </summary>
    internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot)
    {
      snapshot.value = this;
      snapshot.state_amount = this.amount;
    }

    internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot)
    {
      this.amount = snapshot.state_amount;
    }

    /// <summary>
    /// Identity, not state: two filters with the same amount count as different values here.
    /// </summary>
    internal static bool __LS_ValueEquals(global::BelraLix.BrightnessFilter previous, global::BelraLix.BrightnessFilter current) =>
      ReferenceEquals(previous, current);

    /// <summary>
    /// Range only limits the inspector control; the setter stores any float, and ToMatrix clamps
    /// only values below 0. The default of 1 gives ToMatrix a diagonal of 1s.
    /// </summary>
    [SerializeField]
    [global::BelraLix.StateField]
    [global::BelraLix.Animatable]
    [Range(0f, 3f)]
    private float amount = 1f;

    public float Amount
    {
      get => amount;
      set => SetAmountState(value);
    }

    private void SetAmountState(float candidate)
    {
      __LS_Set_amount(candidate);
    }

    /// <summary>
    /// Single write path for amount. An equal value is stored and the method returns without
    /// publishing; float.Equals treats 0 and -0 as equal and NaN as equal to NaN, so storing keeps
    /// the exact value the caller passed. A different value is stored before publishing, so
    /// observers see the new value.
    /// </summary>
    private void __LS_Set_amount(float candidate)
    {
      if (amount.Equals(candidate))
      {
        amount = candidate;
        return;
      }

      float previous = amount;
      amount = candidate;
      try
      {
        PublishStateChange(Members.Amount);
      }
      catch (Exception exception)
      {
        _ = amount;
        // If publishing fails, the previous value is restored and published again, so observers
        // that already saw the new value learn that it reverted. The original exception is then
        // rethrown unchanged.
        amount = previous;
        try
        {
          PublishStateChange(Members.Amount);
        }
        catch (Exception rollbackException)
        {
          // Reached only when the rollback notification also throws; the field still holds the
          // previous value, and both failures are reported together, the original first.
          throw new AggregateException(
            "State transition failed and its rollback also failed.",
            exception,
            rollbackException);
        }

        throw;
      }
    }

    /// <summary>
    /// Hands this instance to StateOwnership.Initialize; it runs after deserialization and after a
    /// state copy.
    /// </summary>
    private void __LS_InitializeOwnedStateCore()
    {
      global::BelraLix.StateOwnership.Initialize(this);
    }

    /// <summary>
    /// Visiting reaches no owned state because amount is a plain float and the core method is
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
    /// A null source or an invalid token throws before dispatch; a valid token for another member,
    /// or a source of another type, makes the core return false instead.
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
      if (source is not global::BelraLix.BrightnessFilter typedSource)
        return false;

      // The replayed value goes through __LS_Set_amount, so it is published and rolled back on
      // failure like any other write.
      if (member == Members.Amount)
      {
        __LS_Set_amount(typedSource.amount);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Runs validation, ownership initialization and collection binding, in that order; in this
    /// class the validate and bind steps are empty, so only StateOwnership.Initialize does work.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
    private void CaptureStateAfterDeserialize()
    {
      __LS_ValidateDeserializedStateCore();
      __LS_InitializeOwnedStateCore();
      __LS_BindStateCollectionsCore();
    }

    /// <summary>
    /// Registers the original-to-copy pair in the context before copying amount straight into the
    /// copy's field, without publishing. StateCopy.CopyByReflection is used only when the created
    /// copy is null or has a different runtime type.
    /// </summary>
    object global::BelraLix.IStateCopyable.CreateStateCopy(global::BelraLix.StateCopyContext context)
    {
      if (context is null)
        throw new System.ArgumentNullException(nameof(context));

      global::BelraLix.BrightnessFilter copy = __LS_CreateStateCopyCore();
      if (copy is not null && copy.GetType() == GetType())
      {
        context.Register(this, copy);
        copy.__LS_CopyStateCore(this, context);
      }
      else
      {
        copy = (global::BelraLix.BrightnessFilter)global::BelraLix.StateCopy.CopyByReflection(this, context);
      }

      // Whichever path produced the copy, it gets ownership initialization and binding.
      copy.__LS_FinishStateCopyCore();
      return copy;
    }

    /// <summary>
    /// Unlike CreateStateCopy, this replays into an existing instance through __LS_Set_amount, so
    /// the change is published. The source must have exactly this runtime type, not merely be
    /// assignable to it.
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

    private global::BelraLix.BrightnessFilter __LS_CreateStateCopyCore()
    {
      return new global::BelraLix.BrightnessFilter();
    }

    /// <summary>
    /// Direct field assignment with no PublishStateChange; it is reached only while building a
    /// copy.
    /// </summary>
    private void __LS_CopyStateCore(object source, global::BelraLix.StateCopyContext context)
    {
      global::BelraLix.BrightnessFilter typedSource = (global::BelraLix.BrightnessFilter)source;
      amount = typedSource.amount;
    }

    private void __LS_ReplayStateCore(object source, global::BelraLix.StateCopyContext context)
    {
      global::BelraLix.BrightnessFilter typedSource = (global::BelraLix.BrightnessFilter)source;
      __LS_Set_amount(typedSource.amount);
    }

    private void __LS_FinishStateCopyCore()
    {
      __LS_InitializeOwnedStateCore();
      __LS_BindStateCollectionsCore();
    }

    /// <inheritdoc/>
    public override ColorMatrix ToMatrix()
    {
      // Negative amounts clamp to 0 and there is no upper clamp: amount 2 puts 2 on the diagonal,
      // and -0.5 puts 0 there.
      float a = Mathf.Max(0f, amount);
      // Each vector carries a in a different position (0, 1, 2) and 0 everywhere else, including
      // the fourth component.
      return new ColorMatrix(new Vector4(a, 0f, 0f, 0f), new Vector4(0f, a, 0f, 0f), new Vector4(0f, 0f, a, 0f));
    }
  }
}
