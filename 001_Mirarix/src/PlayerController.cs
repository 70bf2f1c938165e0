/*
 * Moves a rigidbody player around spherical gravity by working out, on each fixed step, a velocity
 * relative to the planet underfoot, then adding that planet's surface velocity back. FixedTick
 * samples gravity and refreshes grounding. It then chooses up as the ground normal or the
 * direction opposite gravity, and runs ground, air or homing movement. Construct must run before
 * Initialize, and Initialize before ResetPose or FixedTick, because those read the injected
 * settings and gravity and the cached body and camera. Homing overrides locomotion and flies
 * straight at a planet picked from the camera view. Landings, jumps, homing and airtime drive FMOD
 * sounds, particles, camera shake and the Died, Jumped and Landed events.
 */
using System;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using VContainer;

namespace Mirarix {
    /// <summary>Spherical-gravity first-person physics body.</summary>
    [RequireComponent(typeof(Rigidbody), typeof(CapsuleCollider), typeof(PlayerGrounding))]
    public sealed class PlayerController : MonoBehaviour, IPlayerBody {
        PlayerSettings settings;
        PlayerInputBlackboard input;

        public PlayerSettings Settings {
            get { return settings; }
            private set { settings = value; }
        }
        GravityManager gravity;

        public Rigidbody Body { get; private set; }
        public CapsuleCollider Capsule { get; private set; }
        public PlayerGrounding Grounding { get; private set; }
        [Tooltip("Effect root played on landings after Landing Impact Minimum Flight Time. Place it at the intended landing effect position beneath the player.")]
        public ParticleSystem LandingParticles;
        CamController cameraController;
        ShakeManager shake;
        PlayerProgression progression;
        uint landingShakeHandle;
        public PlanetManager World { get; private set; }
        public Vector3 Up { get; private set; } = Vector3.up;
        public Vector3 Velocity { get { return Body ? Body.linearVelocity : Vector3.zero; } }
        public GravitySample Gravity { get; private set; }
        public bool IsAlive { get; private set; } = true;
        public bool IsSkullImmune { get; private set; }
        /// <summary>
        /// Kill returns early while this is true, so a homing player cannot die.
        /// </summary>
        public bool IsInvincible { get { return MovementState == PlayerMovementState.Homing || (World && World.SkullRetreatRemaining > 0f); } }
        public void SetSkullImmunity(bool value) {
            IsSkullImmune = value;
            // Collisions between layers 8 and 30 are switched off while immune and back on when
            // cleared.
            Physics.IgnoreLayerCollision(8, 30, value);
        }
        /// <summary>
        /// Kill also checks IsInvincible, so a non-immune touch can still be ignored.
        /// </summary>
        public void TouchSkull() { if (!IsSkullImmune) Kill(); }
        public bool IsJumpUngrounded => jumpUngroundRemaining > 0f;
        public PlayerMovementState MovementState { get; private set; }
        public PlanetActor HomingTarget { get { return homingTarget; } }
        public PlanetActor AttachedPlanet { get { return mover; } }
        /// <summary>
        /// Subtracts the planet surface velocity added on the last tick, so it equals Velocity when
        /// not attached.
        /// </summary>
        public Vector3 RelativeVelocity { get { return Velocity - (mover ? appliedMoverVelocity : Vector3.zero); } }
        public event Action Died;
        public event Action Jumped;
        public event Action Landed;
        [Inject]
        public void Construct(PlayerSettings settings, PlayerInputBlackboard input, GravityManager gravity, ShakeManager shake, PlayerProgression progression) {
            // Unhooking the previous progression keeps a repeated injection from playing the
            // level-up sound twice.
            if (this.progression != null)
                this.progression.LevelGained -= OnLevelGained;
            Settings = settings;
            this.input = input;
            this.gravity = gravity;
            this.shake = shake;
            this.progression = progression;
            progression.LevelGained += OnLevelGained;
        }
        void OnLevelGained(int level) { PlaySfx(Settings.LevelUpSfx); }

        public void Initialize(CamController camera, PlanetManager world) {
            if (World)
                World.PlanetDestroyed -= OnPlanetDestroyed;
            cameraController = camera;
            World = world;
            World.PlanetDestroyed += OnPlanetDestroyed;
            Body = GetComponent<Rigidbody>();
            Capsule = GetComponent<CapsuleCollider>();
            Grounding = GetComponent<PlayerGrounding>();

            // Gravity is added by hand in FixedTick, and rotation is frozen so only this script
            // orients the body.
            Body.useGravity = false;
            Body.isKinematic = false;
            Body.constraints = RigidbodyConstraints.FreezeRotation;
            Body.interpolation = RigidbodyInterpolation.Interpolate;
            Body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

            Capsule.direction = 1;
            Capsule.radius = Settings.Radius;
            // Height is never less than the diameter. For example, radius 0.5 and height 0.8 give
            // height 1.0 and a center 0.5 up, so the capsule's bottom sits at the transform
            // origin.
            Capsule.height = Mathf.Max(Settings.Height, Settings.Radius * 2f);
            Capsule.center = Vector3.up * Capsule.height * 0.5f;

            if (LandingParticles)
            {
                // With playOnAwake off in every child and the system cleared, the effect only
                // appears through PlayLandingImpact.
                foreach (ParticleSystem system in LandingParticles.GetComponentsInChildren<ParticleSystem>(true))
                {
                    ParticleSystem.MainModule main = system.main;
                    main.playOnAwake = false;
                }
                LandingParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }

        /// <summary>
        /// This is the only path that sets IsAlive back to true after Kill. Effects, homing, the
        /// airtime loop and the planet attachment are torn down before the pose is written.
        /// </summary>
        public void ResetPose(Vector3 position, Quaternion rotation) {
            StopLandingImpact();
            CancelHoming();
            UpdateAirborneSound(false);
            ReleaseMover();
            IsAlive = true;
            SetSkullImmunity(false);
            jumpUngroundRemaining = airborneTime = 0f;
            // An infinite cooldown lets the first landing after a reset play its sound.
            landingCooldown = float.PositiveInfinity;
            groundedLastTick = false;
            Body.position = position;
            Body.rotation = rotation.normalized;
            transform.SetPositionAndRotation(position, Body.rotation);
            Body.linearVelocity = Body.angularVelocity = Vector3.zero;
            // Sampling here gives Up a valid value before the first FixedTick.
            Gravity = gravity.Sample(position);
            Up = -Gravity.Down;
            Grounding.ResetGround();
        }

        void StopLandingImpact()
        {
            // A handle of 0 means no landing shake is tracked.
            if (landingShakeHandle != 0)
            {
                if (cameraController && shake != null)
                    shake.StopShake(cameraController.Cmain.transform, landingShakeHandle);
                landingShakeHandle = 0;
            }
            if (LandingParticles)
                LandingParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        void PlayLandingImpact(float flightTime)
        {
            // The landing impact is skipped for zero airtime or airtime below the minimum, and a
            // negative minimum counts as 0. For example, with a minimum of 0.4 an airtime of 0.3
            // plays nothing.
            if (flightTime <= 0f || flightTime < Mathf.Max(0f, Settings.LandingImpactMinimumFlightTime)) return;
            // Any earlier landing shake is stopped first, so only one handle is ever held.
            StopLandingImpact();
            if (LandingParticles)
            {
                LandingParticles.gameObject.SetActive(true);
                LandingParticles.Play(true);
            }
            landingShakeHandle = shake.AddShake(cameraController.Cmain.transform,
                Settings.LandingCameraShake, false);
        }

        /// <summary>
        /// The planet's surface velocity at the player's position is added to the body, so stepping
        /// onto a moving planet keeps the player at rest relative to it. The rotation is stored for
        /// the camera delta on the next tick.
        /// </summary>
        void Attach(PlanetActor planet) {
            mover = planet;
            previousMoverRotation = planet.Body.rotation;
            appliedMoverVelocity = planet.Body.GetPointVelocity(Body.position);
            Body.linearVelocity += appliedMoverVelocity;
        }

        /// <summary>
        /// The carried velocity is not subtracted from the body here, so on release it stays as
        /// ordinary momentum.
        /// </summary>
        void ReleaseMover() {
            mover = null;
            appliedMoverVelocity = Vector3.zero;
        }

        public void ReceivePlanetContact(PlanetActor planet) {
            if (!planet || !planet.IsAlive) return;
            // Contact with a live planet only matters while homing, where it ends the flight.
            if (MovementState == PlayerMovementState.Homing) {
                CancelHoming();
            }
        }

        void BeginHoming() {
            if (MovementState == PlayerMovementState.Homing) return;
            // The planet being stood on is excluded, so homing always aims at a different planet.
            PlanetActor excluded = Grounding.IsGrounded ? Grounding.SupportPlanet : null;
            Transform head = cameraController.Cmain.transform;
            PlanetActor target = World.FindMostAlignedPlanet(head.position, head.forward, excluded);
            if (!target) return;
            ReleaseMover();
            homingTarget = target;
            // FixedTick cancels homing if this actor's Generation later differs from the recorded
            // value.
            targetGeneration = target.Generation;
            MovementState = PlayerMovementState.Homing;
            groundedLastTick = false;
            jumpUngroundRemaining = 0f;
            if (!Settings.HomingSfx.IsNull)
            {
                // One homing instance is created and reused. HomingStop is set to 0 on start and
                // to 1 in CancelHoming.
                if (!homingSound.isValid())
                {
                    homingSound = RuntimeManager.CreateInstance(Settings.HomingSfx);
                    EventDescription description;
                    homingSound.getDescription(out description);
                    description.getParameterDescriptionByName("HomingStop", out PARAMETER_DESCRIPTION parameter);
                    homingStop = parameter.id;
                }
                homingSound.setParameterByID(homingStop, 0, true);
                homingSound.start();
            }
        }

        public void CancelHoming() {
            if (MovementState != PlayerMovementState.Homing) return;
            MovementState = PlayerMovementState.Normal;
            homingTarget = null;
            // Zeroing velocity leaves the player stopped where homing ended.
            if (Body) Body.linearVelocity = Vector3.zero;
            if (homingSound.isValid()) homingSound.setParameterByID(homingStop, 1, true);
        }

        void OnPlanetDestroyed(PlanetActor planet) {
            if (planet == homingTarget) CancelHoming();
        }

        void UpdateAirborneSound(bool airborne) {
            // This only acts on a change of state. Leaving the air sets GravitatingStop to 1
            // instead of stopping the instance.
            if (airborneSoundActive == airborne) return;
            airborneSoundActive = airborne;
            if (!airborne) {
                if (gravitatingSound.isValid()) gravitatingSound.setParameterByID(gravitatingStop, 1, true);
                return;
            }
            if (Settings.GravitatingSfx.IsNull) return;
            if (!gravitatingSound.isValid()) {
                gravitatingSound = RuntimeManager.CreateInstance(Settings.GravitatingSfx);
                EventDescription description;
                gravitatingSound.getDescription(out description);
                description.getParameterDescriptionByName("GravitatingStop", out PARAMETER_DESCRIPTION parameter);
                gravitatingStop = parameter.id;
            }
            gravitatingSound.setParameterByID(gravitatingStop, 0, true);
            gravitatingSound.start();
        }

        internal static void PlaySfx(EventReference sound) {
            if (sound.IsNull) return;
            EventInstance instance = RuntimeManager.CreateInstance(sound);
            instance.start();
            // Releasing right after start is fire-and-forget: FMOD frees the instance once it
            // finishes.
            instance.release();
        }

        public void FixedTick(float dt) {
            if (!IsAlive) return;
            Gravity = gravity.Sample(Body.position);
            Vector3 previousUp = Up;
            bool wasGrounded = groundedLastTick;
            // While this countdown is positive, IsJumpUngrounded is passed to grounding so a fresh
            // jump is not treated as standing.
            jumpUngroundRemaining = Mathf.Max(0f, jumpUngroundRemaining - dt);
            landingCooldown += dt;

            Grounding.UpdateGrounding(this, IsJumpUngrounded);
            // The press is consumed on every tick, so it is never held over to a later tick.
            if (input.ConsumeHomingPress())
                BeginHoming();
            // Homing is cancelled if the target was destroyed, died, or changed Generation since
            // homing began.
            if (MovementState == PlayerMovementState.Homing &&
                (!homingTarget || !homingTarget.IsAlive || homingTarget.Generation != targetGeneration))
                CancelHoming();
            bool homing = MovementState == PlayerMovementState.Homing;

            bool locomotionGrounded = Grounding.IsGrounded && !homing;
            // On the ground, up follows the surface normal and the snap offset pulls the body onto
            // it. In the air or while homing, up is opposite gravity.
            Up = locomotionGrounded ? Grounding.Normal : -Gravity.Down;
            if (locomotionGrounded)
                Body.position += Grounding.SnapOffset;
            // The player stays attached only while grounded on a planet. Moving onto another
            // planet releases the old one before attaching the new one.
            if (!locomotionGrounded || !Grounding.SupportPlanet)
                ReleaseMover();
            else if (mover != Grounding.SupportPlanet)
            {
                ReleaseMover();
                Attach(Grounding.SupportPlanet);
            }

            Vector3 velocity = Body.linearVelocity;
            Vector3 relativeVelocity = velocity;
            if (mover)
            {
                // The carried velocity from the last tick is removed to get motion relative to the
                // planet, and the camera turns by the planet's rotation since the last tick.
                relativeVelocity -= appliedMoverVelocity;
                Quaternion currentRotation = mover.Body.rotation;
                cameraController.ApplyMoverRotation(currentRotation * Quaternion.Inverse(previousMoverRotation));
                previousMoverRotation = currentRotation;
            }
            Vector3 forward = cameraController.GetPlanarDirection(Up);
            // If the camera gives no usable direction, the body's own forward flattened onto the
            // plane is tried next. If that fails too, a vector perpendicular to Up is used, so
            // LookRotation always gets a nonzero forward.
            if (forward.sqrMagnitude < 0.000001f)
                forward = Vector3.ProjectOnPlane(Body.rotation * Vector3.forward, Up).normalized;
            if (forward.sqrMagnitude < 0.000001f)
                forward = Vector3.Cross(Up, Mathf.Abs(Up.x) < 0.9f ? Vector3.right : Vector3.forward).normalized;
            Body.rotation = Quaternion.LookRotation(forward, Up).normalized;
            if (homing)
            {
                // While homing, any jump is thrown away and velocity aims straight at the target
                // at HomingSpeed each tick. This bypasses the planet-velocity write at the end of
                // the method.
                input.ConsumeJump();
                airborneTime += dt;
                groundedLastTick = false;
                UpdateAirborneSound(true);
                Body.linearVelocity = (homingTarget.Body.position - Body.position).normalized * Settings.HomingSpeed;
                return;
            }

            Vector2 rawMove = Vector2.ClampMagnitude(input.Move, 1f);
            // Stick y maps to forward and stick x to Cross(Up, forward), which is the right-hand
            // direction. The stick is clamped to length 1, so diagonals are no faster.
            Vector3 moveInput = forward * rawMove.y + Vector3.Cross(Up, forward) * rawMove.x;
            bool grounded = locomotionGrounded;
            if (grounded) {
                // Only a transition into support may discard vertical momentum.
                if (!wasGrounded)
                {
                    relativeVelocity = Vector3.ProjectOnPlane(relativeVelocity, Up);
                    PlayLandingImpact(airborneTime);
                    Landed?.Invoke();
                    if (airborneTime >= Settings.LandingMinimumAirTime
                        && landingCooldown >= Settings.LandingSoundCooldown)
                    {
                        PlaySfx(Settings.LandingSfx);
                        landingCooldown = 0f;
                    }
                }
                else
                    relativeVelocity = Quaternion.FromToRotation(previousUp, Up) * Vector3.ProjectOnPlane(relativeVelocity, previousUp);
                // Exponential smoothing toward the target speed that does not depend on frame
                // rate. For example, sharpness 10 and dt 0.02 give a blend of 1 - e^-0.2 ≈ 0.18
                // per tick.
                relativeVelocity = Vector3.Lerp(Vector3.ProjectOnPlane(relativeVelocity, Up),
                    moveInput * Settings.GroundSpeed, 1f - Mathf.Exp(-Settings.GroundSharpness * dt));
                airborneTime = 0f;
            } else {
                // Only the tangential part is steered by AirMove. The part along Up keeps its
                // value and gravity is added to it.
                Vector3 normalVelocity = Vector3.Project(relativeVelocity, Up);
                relativeVelocity = AirMove(relativeVelocity - normalVelocity, moveInput, forward, dt)
                    + normalVelocity + Gravity.Acceleration * dt;
                airborneTime += dt;
            }

            bool jumped = false;
            // The non-short-circuit & makes ConsumeJump run every tick, so a press made in the air
            // is discarded rather than buffered.
            if (input.ConsumeJump() & grounded) {
                // Launch speed comes from v = √(2gh). For example, g 9.8 and h 2 give about 6.26.
                float ascent = Mathf.Sqrt(2f * Gravity.Magnitude * Mathf.Max(0f, Settings.JumpHeight));
                // The old velocity along Up is replaced by the launch speed, and a forward push in
                // the stick direction is added.
                relativeVelocity += Up * ascent - Vector3.Project(relativeVelocity, Up) + moveInput * Settings.JumpForwardSpeed;
                jumpUngroundRemaining = Mathf.Max(0, Settings.JumpUngroundDuration);
                // A jump this tick keeps groundedLastTick false and drops the mover after its
                // velocity is added.
                jumped = true;
                PlaySfx(Settings.JumpSfx);
                Jumped?.Invoke();
            }
            // Staying false on the jump tick makes the next grounded tick count as a landing.
            groundedLastTick = grounded && !jumped;
            UpdateAirborneSound(!groundedLastTick);
            if (mover)
            {
                // The surface velocity is resampled at the current position and added back. On a
                // jump it is kept as momentum and the planet is then released.
                appliedMoverVelocity = mover.Body.GetPointVelocity(Body.position);
                velocity = relativeVelocity + appliedMoverVelocity;
                if (jumped) ReleaseMover();
            }
            else velocity = relativeVelocity;
            Body.linearVelocity = velocity;
        }

        /// <summary>
        /// Steers the tangential velocity in the air. Each stick axis is accelerated up to a cap of
        /// GroundSpeed × AirSpeedMultiplier × stick length; for example, 6 × 0.5 × 1 gives 3. Any
        /// budget left over turns the velocity toward the stick direction.
        /// </summary>
        Vector3 AirMove(Vector3 velocity, Vector3 moveInput, Vector3 forward, float dt) {
            PlayerSettings s = Settings;
            float maxSpeed = s.GroundSpeed * s.AirSpeedMultiplier * moveInput.magnitude;
            float addSpeed = s.AirAcceleration * dt * s.GroundSpeed * s.AirSpeedMultiplier;
            Vector3 strafe = Vector3.Project(moveInput, Vector3.Cross(Up, forward));
            Vector3 along = Vector3.Project(moveInput, forward);
            float strafeAcceleration = addSpeed * strafe.magnitude;
            float forwardAcceleration = addSpeed * along.magnitude;
            float strafeSpeed = Vector3.Dot(velocity, strafe.normalized);
            float forwardSpeed = Vector3.Dot(velocity, along.normalized);
            // Acceleration along an axis stops at the cap. If speed on that axis is already above
            // the cap, it drops to 0 and never becomes negative.
            if (strafeSpeed + strafeAcceleration > maxSpeed)
                strafeAcceleration = Mathf.Max(maxSpeed - strafeSpeed, 0f);
            if (forwardSpeed + forwardAcceleration > maxSpeed)
                forwardAcceleration = Mathf.Max(maxSpeed - forwardSpeed, 0f);
            Vector3 acceleration = strafe.normalized * strafeAcceleration + along.normalized * forwardAcceleration;
            float speed = velocity.magnitude;
            // Below speed 1 the stick direction serves as the heading, since the velocity's
            // direction is unreliable there.
            Vector3 heading = speed > 1f ? velocity / speed : moveInput.normalized;
            Vector3 overspeedAcceleration = Vector3.Project(acceleration, heading);
            Vector3 normalAcceleration = Vector3.ProjectOnPlane(acceleration, heading);
            // Above the cap, the part of the acceleration that pushes along the current heading is
            // scaled by OverspeedAccelerationMultiplier.
            if (speed > maxSpeed && Vector3.Dot(overspeedAcceleration, heading) > 0f)
                overspeedAcceleration *= s.OverspeedAccelerationMultiplier;
            Vector3 controlledAcceleration = normalAcceleration + overspeedAcceleration;
            float remainingAcceleration = addSpeed * moveInput.magnitude;
            // This is the unused share of the acceleration budget, shaped by
            // RemainingAccelerationPower. For example, a budget of 1 with 0.4 used leaves about
            // 0.6, which becomes 0.36 at power 2.
            float remainingControl = 1f - controlledAcceleration.magnitude / (remainingAcceleration + 0.001f);
            remainingControl = remainingAcceleration * Mathf.Pow(remainingControl, s.RemainingAccelerationPower);
            // The leftover budget rotates the velocity toward the stick direction at the same
            // speed, clamped to the budget's length.
            Vector3 remainingDelta = Vector3.ClampMagnitude(moveInput.normalized * speed - velocity, remainingControl);
            if (s.TurnSpeedPreservation > 0f) {
                Vector3 controlledVelocity = velocity + controlledAcceleration;
                Vector3 targetVelocity = controlledVelocity + remainingDelta;
                Vector3 preferredHeading = targetVelocity.sqrMagnitude > s.AirDirectionThreshold * s.AirDirectionThreshold
                    ? targetVelocity.normalized : moveInput.normalized;
                // TurnSpeedPreservation blends the result toward the preferred heading at the
                // controlled speed. A value of 1 keeps the speed fully through a turn.
                remainingDelta = Vector3.Lerp(targetVelocity, preferredHeading * controlledVelocity.magnitude,
                    s.TurnSpeedPreservation) - controlledVelocity;
            }
            controlledAcceleration += remainingDelta;
            float preventedBrakingSpeed = Vector3.Dot(controlledAcceleration, heading);
            // With PreventAirBraking on, any component opposite the heading is removed, so air
            // control can turn but never slow.
            if (s.PreventAirBraking && preventedBrakingSpeed < 0f)
                controlledAcceleration -= heading * preventedBrakingSpeed;
            return velocity + controlledAcceleration;
        }

        /// <summary>
        /// Changes the absolute velocity. The next tick subtracts only the carried planet velocity,
        /// so the change persists as relative motion.
        /// </summary>
        public void AddVelocity(Vector3 change) { if (Body) Body.linearVelocity += change; }

        public void Kill() {
            // Kill does nothing when the player is already dead or invincible.
            if (!IsAlive || IsInvincible) return;
            StopLandingImpact();
            CancelHoming();
            UpdateAirborneSound(false);
            IsAlive = false;
            PlaySfx(Settings.DeathSfx);
            Died?.Invoke();
        }

        /// <summary>
        /// IsAlive is left as it is, so a re-enabled dead player stays dead until ResetPose.
        /// </summary>
        void OnDisable() {
            StopLandingImpact();
            CancelHoming();
            UpdateAirborneSound(false);
            ReleaseMover();
            SetSkullImmunity(false);
        }

        void OnDestroy() {
            if (progression != null) progression.LevelGained -= OnLevelGained;
            if (World) World.PlanetDestroyed -= OnPlanetDestroyed;
            if (gravitatingSound.isValid()) { gravitatingSound.setParameterByID(gravitatingStop, 1, true); gravitatingSound.release(); }
            // The gravitating loop ends through its parameter before release, while the homing
            // sound stops immediately.
            if (homingSound.isValid()) { homingSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE); homingSound.release(); }
        }

        /// <summary>
        /// The planet currently stood on, whose motion is carried along.
        /// </summary>
        PlanetActor mover;
        PlanetActor homingTarget;
        /// <summary>
        /// The planet surface velocity most recently added to the body, which is removed again on
        /// the next tick.
        /// </summary>
        Vector3 appliedMoverVelocity;
        Quaternion previousMoverRotation;
        uint targetGeneration;
        float jumpUngroundRemaining;
        float airborneTime;
        /// <summary>
        /// Seconds since the last landing sound. It gates LandingSoundCooldown.
        /// </summary>
        float landingCooldown;
        bool groundedLastTick;
        EventInstance homingSound;
        EventInstance gravitatingSound;
        FMOD.Studio.PARAMETER_ID homingStop;
        FMOD.Studio.PARAMETER_ID gravitatingStop;
        bool airborneSoundActive;
    }
}
