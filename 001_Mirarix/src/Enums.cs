/*
 * Shared enumerations: easing curves, feedback clocks, game and global time states, movement
 * modes, projectile and weapon perks, and weapon slots.
 */
using System;

namespace Mirarix
{
    internal enum BobPhase
    {
        ToPeak = 0,
        ToFade = 1
    }

    public enum Ease
    {
        EaseInQuad = 0,
        EaseOutQuad = 1,
        EaseInOutQuad = 2,
        EaseInCubic = 3,
        EaseOutCubic = 4,
        EaseInOutCubic = 5,
        EaseInQuart = 6,
        EaseOutQuart = 7,
        EaseInOutQuart = 8,
        EaseInQuint = 9,
        EaseOutQuint = 10,
        EaseInOutQuint = 11,
        EaseInSine = 12,
        EaseOutSine = 13,
        EaseInOutSine = 14,
        EaseInExpo = 15,
        EaseOutExpo = 16,
        EaseInOutExpo = 17,
        EaseInCirc = 18,
        EaseOutCirc = 19,
        EaseInOutCirc = 20,
        Linear = 21,
        Spring = 22,
        EaseInBounce = 23,
        EaseOutBounce = 24,
        EaseInOutBounce = 25,
        EaseInBack = 26,
        EaseOutBack = 27,
        EaseInOutBack = 28,
        EaseInElastic = 29,
        EaseOutElastic = 30,
        EaseInOutElastic = 31
    }

    public enum FeedbackClock
    {
        Scaled = 0,
        PauseAwareUnscaled = 1
    }

    public enum GameState
    {
        MainMenu = 0,
        Playing = 1,
        Paused = 2,
        Dead = 3
    }

    public enum GlobalTimeState
    {
        Regular = 0,
        Stopped = 1,
        Slowed = 2
    }

    public enum PlayerMovementState
    {
        Normal = 0,
        Homing = 1
    }

    /// <summary>
    /// Values are powers of two so perks combine with bitwise OR; Piercing | Homing is 1 | 8 = 9,
    /// and None is no bit set.
    /// </summary>
    [Flags]
    public enum ProjectilePerks
    {
        None = 0,
        Piercing = 1,
        Bouncing = 2,
        Splitshot = 4,
        Homing = 8
    }

    /// <summary>
    /// Plain sequential values, not flags: the first four names match ProjectilePerks but their
    /// numbers differ (Piercing is 0 here, 1 there), so a cast between the two enums changes the
    /// perk.
    /// </summary>
    public enum WeaponPerk
    {
        Piercing = 0,
        Bouncing = 1,
        Splitshot = 2,
        Homing = 3,
        DoubleEmission = 4,
        SpawnerKillExplosion = 5
    }

    public enum WeaponSlot
    {
        /// <summary>
        /// None is zero, so a default WeaponSlot reads as no weapon.
        /// </summary>
        None = 0,
        Pistol = 1,
        Shotgun = 2,
        Minigun = 3
    }
}
