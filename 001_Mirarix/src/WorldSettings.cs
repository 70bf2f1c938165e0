/*
 * Holds world tuning as a ScriptableObject asset: planet materials, optional FMOD event
 * references, and planet size and placement. It also covers spawn growth, gravity, orbit and spin,
 * physics drive, destruction, explosion light and nebula palette settings. Like the player asset
 * it has no logic, and its defaults apply only to newly created assets.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mirarix
{
    [CreateAssetMenu(menuName = "MIRARIX/World Settings")]
    public sealed class WorldSettings : ScriptableObject
    {
        [Header("Planet surface")]
        public Material[] PlanetMaterials;

        [Header("Optional FMOD events")]
        public EventReference SpawnSound, DestructionSound, AliveSound, CollisionSound;

        [Header("Tutorial")]
        [Tooltip("Surface arc distance in front of the authored player spawn, in metres.")]
        [Min(0f)] public float TutorialSpawnerDistance = 20f;

        [Header("Wave multipliers (Clamp01(current wave / 64))")]
        public AnimationCurve BatchSizeMultiplier = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        public AnimationCurve SkullSpeedMultiplier = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        public AnimationCurve PlanetOrbitSpeedMultiplier = AnimationCurve.Linear(0f, 1f, 1f, 1f);

        public Vector2 Radius = new(12f, 20f);
        /// <summary>
        /// The Range attribute limits the inspector to 0–6 subdivisions, and the field is labelled
        /// Mesh Subdivision.
        /// </summary>
        [Range(0, 6), InspectorName("Mesh Subdivision")] public int Subdivision = 2;

        [Header("Placement")]
        public Vector2 DistanceFromCenter = new(20f, 100f);
        public Vector2 DistanceFromPlayer = new(35f, 80f);

        [Header("Spawn growth")]
        [Range(0.001f, 1f)] public float InitialScale = 0.05f;
        [Min(0f)] public float GrowthDuration = 1.5f;
        [Min(0f)] public float SpawnSkin = 1f;

        [Header("Gravity")]
        public float GravityStrength = 34f;
        public float GravityRange = 60f;
        /// <summary>
        /// The default falls linearly from 1 at input 0 to 0 at input 1; ExplosionDistance and
        /// ExplosionLightCurve use the same shape.
        /// </summary>
        public AnimationCurve GravityCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);

        [Header("Orbit and spin (degrees per second)")]
        public Vector2 OrbitSpeed = new(0.5f, 2f);
        public Vector2 MajorSpin = new(0.4f, 1.2f), MinorSpin = new(0.2f, 0.5f);

        [Header("Physics drive")]
        [Min(0.001f)] [FormerlySerializedAs("Density")]
        public float MassDensity = 1f;
        [Min(0f)] public float OrbitSpring = 4f;
        [Min(0f)] public float OrbitDamping = 4f;
        [Min(0f)] public float SpinDrive = 8f;
        [Range(0f, 1f)] public float Bounce = 0.15f;

        [Header("Destruction")]
        [Min(0f)] public float SkullRetreatDuration = 2f;
        public float ExplosionImpulse = 25f;
        public float ExplosionRange = 80f;
        public AnimationCurve ExplosionDistance = AnimationCurve.Linear(0f, 1f, 1f, 0f);

        [Header("Explosion light")]
        [Min(0f)] public float ExplosionLightIntensity = 8f;
        [Min(0f)] public float ExplosionLightDuration = 1f;
        public AnimationCurve ExplosionLightCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);

        [Header("Nebula shadow palette on planet destruction")]
        public Gradient NebulaShadowGradient = new();
        [Min(0f)] public float NebulaShadowDuration = 1f;

        [Min(0f)] public float CollisionSoundMinimumSpeed = 1f;

        public DopplerSettings AliveDoppler = new();
    }
}
