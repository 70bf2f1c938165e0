/*
 * A pooled enemy body that EnemyManager creates, rents, steers and returns. Each Rent rolls
 * per-instance flock parameters from the Vector2 ranges and launches the rigidbody at the current
 * wave speed. Steer applies the manager's velocity corrections with limited acceleration. When
 * damage drains health, the skull is handed to KillSkull, which calls BeginDeath; once
 * PayloadFinished reports true, the manager calls ReturnToPool.
 */
using FMODUnity;
using UnityEngine;

namespace Mirarix
{
    [RequireComponent(typeof(Rigidbody), typeof(SphereCollider))]
    public sealed class Skull : MonoBehaviour, IEnemy
    {
        [Min(0.001f)] public float MaxHealth = 1f;
        [Min(0f)] public float Speed = 12f;
        [Tooltip("Maximum acceleration at base Speed; scales with the current wave speed multiplier.")]
        [Min(0f)] public float SteeringAcceleration = 25f;
        [Header("Flock"), Tooltip("Neighbor range in world metres between skull centers; used for alignment and cohesion.")]
        public Vector2 NeighborDistance = new(8f, 8f);
        [Tooltip("Independent separation range in world metres between skull centers. Set above the combined collider radii.")]
        public Vector2 SeparationDistance = new(2f, 2f);
        public Vector2 PursuitWeight = new(1.5f, 1.5f);
        public Vector2 AlignmentWeight = new(0.5f, 0.5f);
        public Vector2 CohesionWeight = new(0.35f, 0.35f);
        public Vector2 SeparationWeight = new(2f, 2f);
        [Header("Planet avoidance"), Min(0.01f)] public float PreferredSurfaceDistance = 5f;
        [Min(0)] public float PlanetAvoidanceWeight = 4f;
        public GameObject Visual;
        public ParticleSystem DeathParticles;
        public EventReference AliveSound, DeathSound;
        public DopplerSettings AliveDoppler = new();

        /// <summary>
        /// Set by Prepare; audio, speed multipliers, the player and kill handling all go through
        /// it.
        /// </summary>
        internal EnemyManager Owner;
        internal Skull PoolPrefab;
        /// <summary>
        /// The Flock distance and weight fields are rolled once per Rent; FlockVelocity and
        /// FlockRadius are rewritten by the manager every physics step.
        /// </summary>
        internal Vector3 FlockVelocity; internal float FlockRadius, FlockNeighborDistance;
        internal float FlockSeparationDistance, FlockPursuitWeight, FlockAlignmentWeight, FlockCohesionWeight, FlockSeparationWeight;
        SphereCollider shape;
        AudioHandle loop;

        public bool IsAlive { get; private set; }
        /// <summary>
        /// Counts rents and skips 0 when it wraps, so a rented skull never reports generation 0.
        /// </summary>
        public uint Generation { get; private set; }
        public float Health { get; private set; }
        public Rigidbody Body { get; private set; }
        /// <summary>
        /// Acceleration per unit of speed; the defaults give 25 / 12, about 2.08 per second.
        /// </summary>
        public float SteeringResponseRate => Mathf.Max(0f, SteeringAcceleration) / Mathf.Max(0.001f, Speed);
        public float CollisionRadius
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                // Scales the collider radius by the largest absolute axis scale, so a
                // non-uniformly scaled skull reports its widest extent.
                return shape.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            }
        }
        /// <summary>
        /// Without an owner, the base speed is used unscaled.
        /// </summary>
        public float CurrentSpeed => Mathf.Max(0f, Speed) * (Owner ? Owner.SkullSpeedMultiplier : 1f);

        internal void Prepare(EnemyManager owner)
        {
            Owner = owner;
            Body = GetComponent<Rigidbody>();
            shape = GetComponent<SphereCollider>();
            Body.useGravity = false;
            Body.constraints = RigidbodyConstraints.FreezeRotation;
            Body.interpolation = RigidbodyInterpolation.Interpolate;
            Body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        }

        /// <summary>
        /// Accepts the range bounds in either order and clamps them at 0; a range like (8, 8)
        /// always yields 8.
        /// </summary>
        static float Sample(Vector2 range) => Random.Range(Mathf.Max(0f, Mathf.Min(range.x, range.y)), Mathf.Max(0f, Mathf.Max(range.x, range.y)));

        internal void Rent(Vector3 position, Vector3 direction)
        {
            Generation++; if (Generation == 0) Generation = 1;
            FlockNeighborDistance = Sample(NeighborDistance);
            FlockSeparationDistance = Sample(SeparationDistance);
            FlockPursuitWeight = Sample(PursuitWeight);
            FlockAlignmentWeight = Sample(AlignmentWeight);
            FlockCohesionWeight = Sample(CohesionWeight);
            FlockSeparationWeight = Sample(SeparationWeight);
            transform.SetPositionAndRotation(position, Quaternion.LookRotation(direction));
            // Both the transform and the body are set, so the skull starts at the new spot instead
            // of sweeping there from its old pose.
            Body.position = position; Body.rotation = transform.rotation;
            Body.isKinematic = false; Body.useGravity = false;
            Body.linearVelocity = direction.normalized * CurrentSpeed; Body.angularVelocity = Vector3.zero;
            shape.enabled = true; Health = Mathf.Max(0.001f, MaxHealth); IsAlive = true;
            if (Visual) Visual.SetActive(true);
            if (DeathParticles) DeathParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            gameObject.SetActive(true);
            // The looping sound handle is kept so BeginDeath and ReturnToPool can stop it.
            loop = Owner.Audio.Play(AliveSound, transform, 1f, 1f, AudioPauseMode.Continue, AliveDoppler);
        }

        internal void Steer(Vector3 velocityCorrection, float dt)
        {
            if (!IsAlive) return;
            float speed = Mathf.Max(0f, CurrentSpeed);
            // The acceleration limit scales with the wave multiplier. For example, Speed 12,
            // acceleration 25 and a multiplier of 1.5 give a speed of 18 and an acceleration limit
            // of 37.5.
            float acceleration = Mathf.Max(0f, SteeringAcceleration) * speed / Mathf.Max(0.001f, Speed);
            // The correction is turned into an acceleration, capped, applied over dt, and the
            // resulting velocity is capped at the current speed.
            Vector3 acceleratedCorrection = Vector3.ClampMagnitude(velocityCorrection * SteeringResponseRate, acceleration);
            Body.linearVelocity = Vector3.ClampMagnitude(Body.linearVelocity + acceleratedCorrection * dt, speed);
        }

        internal void RetreatFrom(Vector3 center)
        {
            if (!IsAlive) return;
            Vector3 direction = Body.position - center;
            if (direction.sqrMagnitude < 0.000001f) direction = Owner.Player.Up;
            Body.linearVelocity = direction.normalized * CurrentSpeed;
        }

        /// <summary>Visual-only alignment; collision remains a sphere.</summary>
        internal void FacePlayer(Vector3 direction, Vector3 cameraUp)
        {
            // Skips a zero direction; the up vector falls back from camera up, to the visual's up,
            // to a world axis whenever the previous choice is parallel to forward.
            if (direction.sqrMagnitude < 0.000001f) return;
            Transform visual = Visual ? Visual.transform : transform;
            Vector3 forward = direction.normalized;
            Vector3 up = Vector3.ProjectOnPlane(cameraUp, forward);
            if (up.sqrMagnitude < 0.000001f) up = Vector3.ProjectOnPlane(visual.up, forward);
            if (up.sqrMagnitude < 0.000001f)
                up = Vector3.Cross(forward, Mathf.Abs(forward.y) < 0.9f ? Vector3.up : Vector3.right);
            visual.rotation = Quaternion.LookRotation(forward, up.normalized);
        }

        public void ReceiveDamage(float damage)
        {
            // Dead skulls and non-positive damage are ignored, so health can only fall while
            // alive.
            if (!IsAlive || damage <= 0f) return;
            Health -= damage;
            // Health can go negative; death is reported only through the manager, which moves the
            // skull to its dying list.
            if (Health <= 0f) Owner.KillSkull(this);
        }

        void Contact(Collision collision)
        {
            if (!IsAlive || !collision.rigidbody) return;
            if (collision.rigidbody.TryGetComponent(out PlayerController player)) player.TouchSkull();
        }

        /// <summary>
        /// Both enter and stay report contact, so the player keeps being told while touching a
        /// skull.
        /// </summary>
        void OnCollisionEnter(Collision collision) => Contact(collision);
        void OnCollisionStay(Collision collision) => Contact(collision);

        internal void BeginDeath()
        {
            // The GameObject stays active so the death sound and particles can play; the collider
            // and visual are turned off and the body is frozen in place.
            IsAlive = false; loop.Stop(false); shape.enabled = false;
            // Velocities are cleared only while the body is still non-kinematic, before it is
            // switched to kinematic.
            if (!Body.isKinematic) Body.linearVelocity = Body.angularVelocity = Vector3.zero;
            Body.isKinematic = true;
            if (Visual) Visual.SetActive(false);
            Owner.Audio.PlayAt(DeathSound, Body.position);
            if (DeathParticles) DeathParticles.Play(true);
        }
        /// <summary>
        /// With no particle system assigned, the death payload counts as finished immediately.
        /// </summary>
        internal bool PayloadFinished => !DeathParticles || !DeathParticles.IsAlive(true);

        /// <summary>
        /// Also clears any remaining particles and deactivates the object, so it is safe to call on
        /// live skulls during a run reset.
        /// </summary>
        internal void ReturnToPool()
        {
            IsAlive = false; loop.Stop(true); shape.enabled = false;
            if (!Body.isKinematic) Body.linearVelocity = Body.angularVelocity = Vector3.zero;
            Body.isKinematic = true;
            if (DeathParticles) DeathParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            gameObject.SetActive(false);
        }
    }
}
