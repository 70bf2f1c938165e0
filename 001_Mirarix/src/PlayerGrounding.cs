/*
 * Works out each physics step whether the player stands on something and which planet or body
 * supports them. Collision callbacks fill a dictionary of eligible colliders with their averaged
 * contact normals, and also report each touched planet to the PlayerController. UpdateGrounding
 * then rebuilds all support state from scratch: it picks the contact nearest a planet surface,
 * lets a downward sphere-cast step-down probe override it, and drops support if gravity pulls away
 * from the chosen normal. Awake must run first, because eligibility needs the controller and its
 * settings. ResetGround, also run on disable, clears everything.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mirarix {
    /// <summary>Tracks planet contacts and player/planet step-down support.</summary>
    public sealed class PlayerGrounding : MonoBehaviour {
        /// <summary>
        /// Maps each touching collider to its normalized summed contact normal from the latest
        /// enter or stay callback. Entries are removed on exit, or in UpdateGrounding once they
        /// stop being eligible.
        /// </summary>
        readonly Dictionary<Collider, Vector3> contacts = new Dictionary<Collider, Vector3>();
        /// <summary>
        /// Reused buffer for ineligible colliders, which are removed only after the loop because a
        /// Dictionary cannot change during foreach.
        /// </summary>
        readonly List<Collider> stale = new List<Collider>();
        PlayerController controller;

        public bool IsGrounded { get; private set; }
        public bool HasContact { get { return contacts.Count > 0; } }
        public bool IsStepDown { get; private set; }
        public Vector3 Normal { get; private set; }
        public Vector3 SnapOffset { get; private set; }
        public PlanetActor SupportPlanet { get; private set; }
        public Rigidbody SupportBody { get; private set; }

        void Awake() { controller = GetComponent<PlayerController>(); }

        /// <summary>
        /// The layer test checks the collider's layer bit in the mask. For example, layer 8 passes
        /// only if bit value 256 is set.
        /// </summary>
        bool Eligible(Collider other) {
            return other && other.enabled && other.gameObject.activeInHierarchy && !other.isTrigger && controller &&
                controller.Settings && (controller.Settings.CollisionMask.value & (1 << other.gameObject.layer)) != 0;
        }
        static PlanetActor Planet(Collider other) { return other.GetComponentInParent<PlanetActor>(); }

        void OnCollisionEnter(Collision collision) { Receive(collision); }
        void OnCollisionStay(Collision collision) { Receive(collision); }
        void Receive(Collision collision) {
            if (!Eligible(collision.collider)) return;
            Vector3 normal = Vector3.zero;
            // If the contact normals cancel out, normalized gives a zero vector.
            for (int i = 0; i < collision.contactCount; i++) normal += collision.GetContact(i).normal;
            contacts[collision.collider] = normal.normalized;
            controller.ReceivePlanetContact(Planet(collision.collider));
        }

        void OnCollisionExit(Collision collision) { contacts.Remove(collision.collider); }

        void OnDisable() { ResetGround(); }

        public void ResetGround() {
            contacts.Clear();
            stale.Clear();
            IsGrounded = IsStepDown = false;
            SupportPlanet = null;
            SupportBody = null;
            Normal = SnapOffset = Vector3.zero;
        }

        public void UpdateGrounding(PlayerController player, bool jumpUngrounded) {
            IsGrounded = IsStepDown = false;
            SupportPlanet = null;
            SupportBody = null;
            SnapOffset = Vector3.zero;
            stale.Clear();
            float nearest = float.PositiveInfinity;
            foreach (KeyValuePair<Collider, Vector3> contact in contacts) {
                if (!Eligible(contact.Key)) { stale.Add(contact.Key); continue; }
                PlanetActor planet = Planet(contact.Key);
                if (planet && !planet.IsAlive) continue;
                // Distance from the planet's surface is the absolute gap between centre distance
                // and radius, so a body 10.5 from a radius-10 planet gives 0.5. Non-planet
                // colliders score 0, and because ties are skipped, the first of them wins.
                float surface = planet ? Mathf.Abs(Vector3.Distance(player.Body.position, planet.Body.position) - planet.Radius) : 0f;
                if (surface >= nearest) continue;
                nearest = surface;
                SupportPlanet = planet;
                SupportBody = contact.Key.attachedRigidbody;
                // Planet support uses the radial direction from the planet centre rather than the
                // physics contact normal.
                Normal = planet ? (player.Body.position - planet.Body.position).normalized : contact.Value;
                IsGrounded = true;
            }
            foreach (Collider other in stale) contacts.Remove(other);
            // Only IsGrounded is cleared here; the support planet, body and normal chosen from
            // contacts stay set.
            if (jumpUngrounded) { IsGrounded = false; return; }

            // The probe runs even when contacts already grounded the player, and a hit overwrites
            // that support.
            PlanetActor nearestSurface = player.World.FindNearestSurface(player.Body.position, null);
            if (nearestSurface && player.Settings.StepDownDistance > 0f) {
                Vector3 probeDirection = (player.Body.position - nearestSurface.Body.position).normalized;
                float probeRadius = Mathf.Max(0.04f, player.Capsule.radius);
                const float probeClearance = 0.02f;
                // The sphere starts probeRadius plus clearance outward from the body, for example
                // 0.52 for radius 0.5. It sweeps toward the planet and ignores this object's own
                // layer.
                if (Physics.SphereCast(player.Body.position + probeDirection * (probeRadius + probeClearance),
                    probeRadius, -probeDirection, out RaycastHit stepHit,
                    player.Settings.StepDownDistance + probeClearance,
                    player.Settings.CollisionMask.value & ~(1 << gameObject.layer),
                    QueryTriggerInteraction.Ignore) && Eligible(stepHit.collider)) {
                    PlanetActor planet = Planet(stepHit.collider);
                    if (!planet || planet.IsAlive) {
                        SupportPlanet = planet;
                        SupportBody = stepHit.rigidbody;
                        Normal = planet ? (stepHit.point - planet.Body.position).normalized : stepHit.normal;
                        // Clearance is subtracted so the snap lands the sphere at the hit. A hit
                        // at distance 0.3 gives a 0.28 offset toward the planet, never negative.
                        SnapOffset = -probeDirection * Mathf.Max(0f, stepHit.distance - probeClearance);
                        IsGrounded = true;
                        // Step-down means the probe alone supplied support, with no collision
                        // contacts at all.
                        IsStepDown = contacts.Count == 0;
                    }
                }
            }

            // Support is dropped when gravity pulls away from its surface.
            if (IsGrounded && Vector3.Dot(player.Gravity.Acceleration, Normal) > 0f) {
                IsGrounded = IsStepDown = false;
                SupportPlanet = null;
                SupportBody = null;
                SnapOffset = Vector3.zero;
            }
        }
    }
}
