/*
 * Makes a bare Tab press insert a tab character while enabled, by adding Resolve to the editable's
 * key resolver on enable and removing it on disable.
 */
using System;
namespace BelraLix
{
    [Serializable, TypeGroup("Keys", 3),
     TypeDescription("Tab inserts a tab character instead of moving focus")]
    public sealed class TabKeyBehavior : InputBehavior
    {
        protected override void OnEnable()
        {
            editable.KeyResolver.Subscribe(Resolve, 0);
        }

        protected override void OnDisable()
        {
            editable.KeyResolver.Unsubscribe(Resolve);
        }

        private void Resolve(ref KeyResolve key)
        {
            if (key.action != EditAction.Insert) return;
            // Any modifier, such as Shift+Tab, leaves the key's action unchanged.
            if (key.key != NativeKeyCode.Tab || key.modifiers != NativeModifiers.None) return;
            key.action = EditAction.InsertTab;
        }
    }
}
