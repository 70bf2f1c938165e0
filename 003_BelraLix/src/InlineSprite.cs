using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using UnityEngine;
namespace BelraLix
{
[Serializable]
public class InlineSprite : InlineMedia, IStateAccessSource, IPropertySource
{
[Tooltip("Sprite drawn for this entry.")]
[SerializeField, StateProperty]
private UnityEngine.Sprite sprite;
StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;
IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;
protected internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot)
{
snapshot.value = this;
base.__LS_CaptureValueSnapshot(ref snapshot.baseState);
snapshot.state_sprite = this.sprite;
snapshot.state_color = this.color;
snapshot.state_preserveAspect = this.preserveAspect;
}
protected internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot)
{
base.__LS_RestoreValueSnapshot(in snapshot.baseState);
this.sprite = snapshot.state_sprite;
this.color = snapshot.state_color;
this.preserveAspect = snapshot.state_preserveAspect;
}
internal static bool __LS_ValueEquals(InlineSprite previous, InlineSprite current)
{
return ReferenceEquals(previous, current);
}
[GeneratedCode("BelraLix.StateCodeGen", "1.0")]
public UnityEngine.Sprite Sprite
{
get => this.sprite;
set => this.__LS_Set_sprite(value);
}
void __LS_Set_sprite(UnityEngine.Sprite candidate)
{
if (ReferenceEquals(this.sprite, candidate))
{
this.sprite = candidate;
return;
}
var previous = this.sprite;
this.sprite = candidate;
try
{
this.PublishStateChange(Members.Sprite);
}
catch (Exception error)
{
this.sprite = previous;
try
{
this.PublishStateChange(Members.Sprite);
}
catch (Exception rollbackError)
{
throw new AggregateException("State transition failed and its rollback also failed.", error, rollbackError);
}
throw;
}
}
[GeneratedCode("BelraLix.StateCodeGen", "1.0")]
public UnityEngine.Color Color
{
get => this.color;
set => this.__LS_Set_color(value);
}
void __LS_Set_color(UnityEngine.Color candidate)
{
if (ValueEquality<UnityEngine.Color>.Same(this.color, candidate))
{
this.color = candidate;
return;
}
var previous = this.color;
this.color = candidate;
try
{
this.PublishStateChange(Members.Color);
}
catch (Exception error)
{
this.color = previous;
try
{
this.PublishStateChange(Members.Color);
}
catch (Exception rollbackError)
{
throw new AggregateException("State transition failed and its rollback also failed.", error, rollbackError);
}
throw;
}
}
[GeneratedCode("BelraLix.StateCodeGen", "1.0")]
public bool PreserveAspect
{
get => this.preserveAspect;
set => this.__LS_Set_preserveAspect(value);
}
void __LS_Set_preserveAspect(bool candidate)
{
if (ValueEquality<bool>.Same(this.preserveAspect, candidate))
{
this.preserveAspect = candidate;
return;
}
var previous = this.preserveAspect;
this.preserveAspect = candidate;
try
{
this.PublishStateChange(Members.PreserveAspect);
}
catch (Exception error)
{
this.preserveAspect = previous;
try
{
this.PublishStateChange(Members.PreserveAspect);
}
catch (Exception rollbackError)
{
throw new AggregateException("State transition failed and its rollback also failed.", error, rollbackError);
}
throw;
}
}
protected override void __LS_InitializeOwnedStateCore() { StateOwnership.Initialize(this); }
protected override void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor) { base.__LS_VisitOwnedStateCore(visitor); }
protected override void __LS_BindStateCollectionsCore() { base.__LS_BindStateCollectionsCore(); }
protected override void __LS_ValidateDeserializedStateCore() { base.__LS_ValidateDeserializedStateCore(); }
protected override bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
{
if(source is InlineSprite value)
{
if(member == Members.Sprite) { this.__LS_Set_sprite(value.sprite); return true; }
if(member == Members.Color) { this.__LS_Set_color(value.color); return true; }
if(member == Members.PreserveAspect) { this.__LS_Set_preserveAspect(value.preserveAspect); return true; }
}
return base.__LS_ReplayStateMemberCore(source, member);
}
protected override InlineMedia __LS_CreateStateCopyCore() { return new InlineSprite(); }
protected override void __LS_CopyStateCore(object source, StateCopyContext context)
{
base.__LS_CopyStateCore(source, context);
var value = (InlineSprite)source;
sprite = value.sprite;
color = value.color;
preserveAspect = value.preserveAspect;
}
protected override void __LS_ReplayStateCore(object source, StateCopyContext context)
{
base.__LS_ReplayStateCore(source, context);
var value = (InlineSprite)source;
__LS_Set_sprite(value.sprite);
__LS_Set_color(value.color);
__LS_Set_preserveAspect(value.preserveAspect);
}
[Tooltip("Tint color multiplied with the sprite.")]
[SerializeField, StateProperty]
private UnityEngine.Color color = UnityEngine.Color.white;
[Tooltip("Keeps the sprite's native aspect ratio, letterboxed inside the size box; off stretches it to fill.")]
[SerializeField, StateProperty]
private bool preserveAspect = true;
public static class Members {
public static readonly StateMember Sprite = StateMember.Create<InlineSprite>(1);
public static readonly StateMember Color = StateMember.Create<InlineSprite>(2);
public static readonly StateMember PreserveAspect = StateMember.Create<InlineSprite>(3);
}
public static class StateAccess {
public static readonly StateAccessor<InlineSprite, UnityEngine.Sprite> Sprite =
new StateAccessor<InlineSprite, UnityEngine.Sprite>(Members.Sprite, "sprite", static __lsOwner => __lsOwner.sprite, static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_sprite(__lsValue), null, PropertyValueAdapters.Get<UnityEngine.Sprite>());
public static readonly StateAccessor<InlineSprite, UnityEngine.Color> Color =
new StateAccessor<InlineSprite, UnityEngine.Color>(Members.Color, "color", static __lsOwner => __lsOwner.color, static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_color(__lsValue), null, PropertyValueAdapters.Get<UnityEngine.Color>());
public static readonly StateAccessor<InlineSprite, bool> PreserveAspect =
new StateAccessor<InlineSprite, bool>(Members.PreserveAspect, "preserveAspect", static __lsOwner => __lsOwner.preserveAspect, static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_preserveAspect(__lsValue), null, PropertyValueAdapters.Get<bool>());
static readonly StateAccessor[] __lsOwnAccess = new StateAccessor[]
{
Sprite,
Color,
PreserveAspect,
};
public static readonly StateAccessor[] All = StateArray.Concat(InlineMedia.StateAccess.All, __lsOwnAccess);
static readonly StateAccessor[] __lsOwnMarked = StateAccessors.None;
public static readonly StateAccessor[] Marked = StateArray.Concat(InlineMedia.StateAccess.Marked, __lsOwnMarked);
}
public static class PropertyAccess
{
static readonly IPropertyReader[] __lsOwnProperties = new IPropertyReader[]
{
StateAccess.Sprite,
StateAccess.Color,
StateAccess.PreserveAspect,
};
public static readonly IPropertyReader[] __LS_Table = StateArray.Concat(InlineMedia.PropertyAccess.__LS_Table, __lsOwnProperties);
}
[EditorBrowsable(EditorBrowsableState.Never)]
public struct __LS_ValueSnapshot
{
internal InlineSprite value;
internal InlineMedia.__LS_ValueSnapshot baseState;
internal UnityEngine.Sprite state_sprite;
internal UnityEngine.Color state_color;
internal bool state_preserveAspect;
public bool StateEquals(InlineSprite current)
{
if (current == null) return this.value == null;
if (this.value == null) return false;
if (!ReferenceEquals(this.value, current)) return false;
if (!this.baseState.StateEquals(current)) return false;
if (!ReferenceEquals(this.state_sprite, current.sprite)) return false;
if (!ValueEquality<UnityEngine.Color>.Same(this.state_color, current.color)) return false;
if (!ValueEquality<bool>.Same(this.state_preserveAspect, current.preserveAspect)) return false;
return true;
}
public bool StateEquals(in __LS_ValueSnapshot current)
{
if ((this.value == null) != (current.value == null)) return false;
if (this.value == null) return true;
if (!ReferenceEquals(this.value, current.value)) return false;
if (!this.baseState.StateEquals(current.baseState)) return false;
if (!ReferenceEquals(this.state_sprite, current.state_sprite)) return false;
if (!ValueEquality<UnityEngine.Color>.Same(this.state_color, current.state_color)) return false;
if (!ValueEquality<bool>.Same(this.state_preserveAspect, current.state_preserveAspect)) return false;
return true;
}
public InlineSprite Restore()
{
if (this.value == null) return null;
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
this.value = source.value;
this.baseState.CopyFrom(source.baseState);
this.state_sprite = source.state_sprite;
this.state_color = source.state_color;
this.state_preserveAspect = source.state_preserveAspect;
}
}
[EditorBrowsable(EditorBrowsableState.Never)]
public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<InlineSprite, __LS_ValueSnapshot>
{
public void Capture(InlineSprite value, ref __LS_ValueSnapshot snapshot)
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
public bool StateEquals(InlineSprite value, in __LS_ValueSnapshot snapshot)
{
var captured = snapshot;
return captured.StateEquals(value);
}
public bool SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
{
var captured = previous;
return captured.StateEquals(current);
}
public bool SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
{
return InlineSprite.__LS_ValueEquals(previous.value, current.value);
}
public InlineSprite Restore(in __LS_ValueSnapshot snapshot)
{
var captured = snapshot;
return captured.Restore();
}
public InlineSprite SnapshotValue(in __LS_ValueSnapshot snapshot)
{
return snapshot.value;
}
public bool ValuesEqual(InlineSprite previous, InlineSprite current)
{
return InlineSprite.__LS_ValueEquals(previous, current);
}
}
}
}
