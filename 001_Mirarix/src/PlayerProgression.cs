/*
 * Tracks experience, level, unlocked weapons and per-weapon projectile perks for one run, driven
 * by the reward list in PlayerSettings.Levels. GainSpawnerExperience adds the per-spawner amount
 * and, while it covers the current threshold, consumes it and applies the reward at index
 * rewardsEarned. A reward may enable the spawner-kill explosion, fold a perk into a weapon's
 * ProjectileModifiers, or unlock a weapon. ResetRun, also called by the constructor, restores the
 * pistol-only start state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirarix {
    /// <summary>
    /// Which fields matter depends on Perk: ExplosionRadius for SpawnerKillExplosion, SplitAngle
    /// for Splitshot, and the two homing values for Homing. Weapon is ignored for the explosion
    /// perk, and other perks with Weapon None are skipped.
    /// </summary>
    [Serializable]
    public sealed class WeaponPerkReward {
        public WeaponPerk Perk;
        public WeaponSlot Weapon = WeaponSlot.Pistol;
        [Min(0f)] public float ExplosionRadius = 15f;
        [Range(0f, 90f)] public float SplitAngle = 15f;
        [Min(0f)] public float HomingRange = 60f;
        [Tooltip("Degrees per second. Zero redirects instantly.")]
        [Min(0f)] public float HomingTurnSpeed = 360f;
    }

    /// <summary>
    /// Entry i of settings.Levels is applied on reaching Level i + 2.
    /// </summary>
    [Serializable]
    public sealed class PlayerLevelReward {
        public WeaponSlot UnlockWeapon;
        [Tooltip("XP cost from the preceding level. Excess XP carries forward.")]
        [Min(1f)] public float ExperienceRequired = 1f;
        public List<WeaponPerkReward> Perks = new List<WeaponPerkReward>();
    }

    /// <summary>
    /// As a struct, it is handled by copy, so changes must be written back into the dictionary, as
    /// GainSpawnerExperience does.
    /// </summary>
    public struct ProjectileModifiers {
        public ProjectilePerks Perks;
        public int EmissionMultiplier;
        public float SplitAngle;
        public float HomingRange;
        public float HomingTurnSpeed;
        public bool Has(ProjectilePerks perk) { return (Perks & perk) != 0; }

        public void Grant(WeaponPerkReward reward) {
            switch (reward.Perk) {
                // An unset multiplier of 0 counts as 1, so grants give 2, 4, 8 and so on. checked
                // throws OverflowException instead of wrapping past int range.
                case WeaponPerk.DoubleEmission: EmissionMultiplier = checked(Mathf.Max(1, EmissionMultiplier) * 2); break;
                case WeaponPerk.Piercing: Perks |= ProjectilePerks.Piercing; break;
                case WeaponPerk.Bouncing: Perks |= ProjectilePerks.Bouncing; break;
                // Perk flags accumulate, while angle and homing values from a later grant
                // overwrite earlier ones.
                case WeaponPerk.Splitshot: Perks |= ProjectilePerks.Splitshot; SplitAngle = Mathf.Clamp(reward.SplitAngle, 0f, 90f); break;
                case WeaponPerk.Homing:
                    Perks |= ProjectilePerks.Homing;
                    HomingRange = Mathf.Max(0f, reward.HomingRange);
                    HomingTurnSpeed = Mathf.Max(0f, reward.HomingTurnSpeed);
                    break;
            }
        }
    }

    public sealed class PlayerProgression : IRunReset {
        readonly PlayerSettings settings;
        readonly HashSet<WeaponSlot> unlocked = new HashSet<WeaponSlot>();
        readonly Dictionary<WeaponSlot, ProjectileModifiers> modifiers = new Dictionary<WeaponSlot, ProjectileModifiers>();
        int rewardsEarned;

        public int Level { get { return rewardsEarned + 1; } }
        public bool HasSpawnerKillExplosion { get; private set; }
        public float SpawnerKillExplosionRadius { get; private set; }
        public float Experience { get; private set; }
        /// <summary>
        /// Max level is reached when Levels is null or every entry has been consumed; NextThreshold
        /// is then 0.
        /// </summary>
        public bool IsMaxLevel { get { return settings.Levels == null || rewardsEarned >= settings.Levels.Count; } }
        public float NextThreshold {
            get { return IsMaxLevel ? 0f : Mathf.Max(1f, settings.Levels[rewardsEarned]?.ExperienceRequired ?? 1f); }
        }
        public float NormalizedExperience {
            // For example, 3 XP toward a threshold of 4 gives 0.75.
            get { return IsMaxLevel ? 1f : Mathf.Clamp01(Experience / NextThreshold); }
        }
        public event Action Changed;
        public event Action ExperienceGained;
        public event Action<int> LevelGained;
        public event Action<WeaponSlot> WeaponUnlocked;

        public PlayerProgression(PlayerSettings settings) { this.settings = settings; ResetRun(); }
        public bool IsUnlocked(int slot) { return unlocked.Contains((WeaponSlot)slot); }
        /// <summary>
        /// Returns a copy, or all-default values for a weapon with no perks.
        /// </summary>
        public ProjectileModifiers ForWeapon(int slot) {
            ProjectileModifiers value;
            return modifiers.TryGetValue((WeaponSlot)slot, out value) ? value : default(ProjectileModifiers);
        }

        public void ResetRun() {
            rewardsEarned = 0;
            Experience = 0f;
            modifiers.Clear();
            unlocked.Clear();
            unlocked.Add(WeaponSlot.Pistol);
            HasSpawnerKillExplosion = false;
            SpawnerKillExplosionRadius = 0f;
            Changed?.Invoke();
        }

        public void GainSpawnerExperience() {
            // A zero or negative amount returns without raising any events.
            float amount = Mathf.Max(0f, settings.ExperiencePerSpawner);
            if (amount <= 0f) {
                return;
            }
            if (!IsMaxLevel) {
                Experience += amount;
                // One gain can cross several levels. With thresholds 2 then 3, gaining 6 leaves 4
                // after the first level and 1 after the second.
                while (!IsMaxLevel && Experience >= NextThreshold) {
                    Experience -= NextThreshold;
                    // A null entry still uses up a level.
                    PlayerLevelReward reward = settings.Levels[rewardsEarned++];
                    if (reward != null) {
                        if (reward.Perks != null)
                        {
                            foreach (WeaponPerkReward granted in reward.Perks)
                            {
                                if (granted == null)
                                {
                                    continue;
                                }
                                if (granted.Perk == WeaponPerk.SpawnerKillExplosion)
                                {
                                    HasSpawnerKillExplosion = true;
                                    SpawnerKillExplosionRadius = Mathf.Max(0f, granted.ExplosionRadius);
                                }
                                else if (granted.Weapon != WeaponSlot.None)
                                {
                                    ProjectileModifiers updated = ForWeapon((int)granted.Weapon);
                                    updated.Grant(granted);
                                    modifiers[granted.Weapon] = updated;
                                }
                            }
                        }
                        // HashSet.Add returns false for an already unlocked weapon, so the event
                        // fires only on first unlock.
                        if (reward.UnlockWeapon != WeaponSlot.None && unlocked.Add(reward.UnlockWeapon))
                            WeaponUnlocked?.Invoke(reward.UnlockWeapon);
                    }
                    // Raised once per level crossed, after that level's rewards, with the new
                    // level number.
                    LevelGained?.Invoke(Level);
                }
                // Leftover experience is discarded once the last reward has been taken.
                if (IsMaxLevel) {
                    Experience = 0f;
                }
            }
            // Also fires at max level, even though no experience was added.
            ExperienceGained?.Invoke();
            Changed?.Invoke();
        }
    }
}
