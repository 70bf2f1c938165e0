/*
 * Holds the player's tuning data as a ScriptableObject asset created from the MIRARIX menu. It
 * covers experience and level rewards, feedback curves, movement, jump, gravity, camera and sound
 * settings. The class has no logic of its own: every value is a serialized field. Field defaults
 * apply only to newly created assets, since saved assets keep their serialized values.
 */
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mirarix
{
    [CreateAssetMenu(menuName = "MIRARIX/Player Settings")]
    public sealed class PlayerSettings : ScriptableObject
    {
        [Header("Experience and levels")]
        [Min(0f)] public float ExperiencePerSpawner = 1f;
        [Tooltip("Each entry is the XP cost and rewards for the next level. Runs start at level 1 with pistol only.")]
        public List<PlayerLevelReward> Levels = new() {
            new PlayerLevelReward { ExperienceRequired = 1f, UnlockWeapon = WeaponSlot.Shotgun },
            new PlayerLevelReward { ExperienceRequired = 2f, UnlockWeapon = WeaponSlot.Minigun },
            new PlayerLevelReward { ExperienceRequired = 3f, Perks = new() { new WeaponPerkReward { Weapon = WeaponSlot.Pistol, Perk = WeaponPerk.Piercing } } },
            new PlayerLevelReward { ExperienceRequired = 4f, Perks = new() { new WeaponPerkReward { Weapon = WeaponSlot.Shotgun, Perk = WeaponPerk.Bouncing } } },
            new PlayerLevelReward { ExperienceRequired = 5f, Perks = new() { new WeaponPerkReward { Weapon = WeaponSlot.Pistol, Perk = WeaponPerk.Splitshot } } },
            new PlayerLevelReward { ExperienceRequired = 6f, Perks = new() { new WeaponPerkReward { Weapon = WeaponSlot.Minigun, Perk = WeaponPerk.Homing } } }
        };

        /// <summary>
        /// Curves and shakes read by the experience HUD for the bar pop, the level-up flash, and
        /// the gain and max-level shakes.
        /// </summary>
        public ExperienceFeedbackSettings ExperienceFeedback = new();

        [Header("Nebula palette shadow")]
        [ColorUsage(false)] public Color MainMenuNebulaShadowColor = new(0.12f, 0.02f, 0.18f, 1f);
        [ColorUsage(false)] public Color GameplayNebulaShadowColor = new(0.5660378f, 0f, 0f, 1f);

        [Header("Capsule")]
        public float Radius = 0.4f;
        public float Height = 2f;

        [Header("Ground movement")]
        public float GroundSpeed = 10f;
        public float GroundSharpness = 15f;
        [Tooltip("Spherecast snap distance toward the nearest planet surface, active except during jump ungrounding.")]
        [FormerlySerializedAs("GroundProbeDistance")]
        public float StepDownDistance = 0.12f;
        /// <summary>
        /// The default mask includes every layer except 8, 10 and 11.
        /// </summary>
        public LayerMask CollisionMask = ~((1 << 8) | (1 << 10) | (1 << 11));

        [Header("Jump")]
        public float JumpHeight = 1.5f;
        public float JumpForwardSpeed = 10f;
        [Tooltip("Jump-only interval that suppresses contact grounding and surface snapping.")]
        [FormerlySerializedAs("UngroundDuration")]
        public float JumpUngroundDuration = 0.1f;
        [Header("Ctrl planet homing")]
        [Min(0f)] public float HomingSpeed = 40f;

        [Header("Player SFX")]
        public EventReference LevelUpSfx;
        public EventReference LandingSfx;
        public EventReference JumpSfx;
        public EventReference HomingSfx;
        public EventReference GravitatingSfx;
        public EventReference DeathSfx;
        public EventReference EnemyTooCloseSfx;
        /// <summary>
        /// Min attributes clamp values only when they are edited in the inspector; code that sets
        /// these fields is not clamped.
        /// </summary>
        [Min(0f)] public float LandingSoundCooldown = 0.3f;
        [Min(0f)] public float LandingMinimumAirTime = 0.1f;

        [Header("Landing impact")]
        [Tooltip("Minimum continuous airborne + homing time, in gameplay seconds, before landing plays particles and camera shake.")]
        [Min(0f)] public float LandingImpactMinimumFlightTime = 0.75f;
        public ShakeBobSettings LandingCameraShake = new()
        {
            Translation = new(0f, -0.08f, 0f),
            Rotation = new(6f, 0f, 0f),
            Duration = 0.25f
        };

        [Header("Enemy proximity warning")]
        [Tooltip("Minimum/maximum skull distance. At or below minimum, use minimum cooldown; beyond maximum, stay silent.")]
        public Vector2 EnemyCloseDistance = new(4f, 20f);
        [Tooltip("Minimum/maximum seconds between warnings, interpolated over Enemy Close Distance.")]
        public Vector2 EnemyCloseCooldown = new(0.25f, 1.5f);
        [Tooltip("Normalized distance (0=minimum, 1=maximum) maps to the blend between minimum and maximum warning cooldown.")]
        public AnimationCurve EnemyCloseCooldownCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        [Header("ULTRAKILL air movement")]
        public float AirSpeedMultiplier = 2f;
        public float AirAcceleration = 50f;
        public float AirDirectionThreshold = 0.001f;
        public float OverspeedAccelerationMultiplier = 0.4f;
        public float RemainingAccelerationPower = 3f;
        /// <summary>
        /// Range(0, 1) limits the inspector slider to the unit interval.
        /// </summary>
        [Range(0f, 1f)] public float TurnSpeedPreservation = 1f;
        public bool PreventAirBraking = false;

        [Header("Gravity")]
        public float GravityCancellationThreshold = 0.05f;
        public float FallbackGravity = 10f;
        public Vector3 InitialGravityDirection = Vector3.down;

        [Header("Camera")]
        public float DefaultFov = 126.1f;
        public float MouseSensitivity = 1f;
        public float PitchLimit = 89f;
        public float RotationSharpness = 60f;
        [Tooltip("Exponential gravity-frame alignment, independent of mouse-look Rotation Sharpness.")]
        [Min(0f)] public float GravityAlignmentSharpness = 10f;
        public float FollowSharpness = 999999f;
        public float EyeHeightRatio = 0.9f;
    }
}
