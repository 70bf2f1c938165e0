/*
 * Shared input state, written by InputManager and read by gameplay code. Continuous values (Move,
 * Look, FireHeld) persist, while presses latch as flags until a Consume call reads and clears
 * them.
 */
namespace Mirarix;

using UnityEngine;

public sealed class PlayerInputBlackboard
{
    public Vector2 Move;
    public Vector2 Look;
    public bool FireHeld { get; internal set; }
    bool jump;
    bool fire;
    bool reload;
    bool homingPress;
    int weapon;

    internal void PressHoming() => homingPress = true;

    public bool ConsumeHomingPress()
    {
        bool value = homingPress;
        homingPress = false;
        return value;
    }

    internal void PressJump() => jump = true;
    internal void PressFire() => fire = true;
    internal void PressReload() => reload = true;
    /// <summary>
    /// A later selection overwrites an earlier one: Weapon1 then Weapon3 before a read gives 3.
    /// </summary>
    internal void SelectWeapon(int value) => weapon = value;

    /// <summary>押下を一度だけ取り出す。値側（Move / Look / FireHeld）は残す。</summary>
    public bool ConsumeJump() { bool value = jump; jump = false; return value; }
    /// <summary>
    /// A press stays latched until read, so a press consumed two frames later still returns true
    /// once, then false.
    /// </summary>
    public bool ConsumeFire() { bool value = fire; fire = false; return value; }
    public bool ConsumeReload() { bool value = reload; reload = false; return value; }

    /// <summary>選択要求は 0 が未要求。</summary>
    public int ConsumeWeaponSelection() { int value = weapon; weapon = 0; return value; }

    /// <summary>すべての入力状態を初期値へ戻す。</summary>
    public void ResetRuntimeState()
    {
        Look = Move = default;
        FireHeld = jump = fire = reload = homingPress = false;
        weapon = 0;
    }
}
