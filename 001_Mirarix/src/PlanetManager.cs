/*
 * Pools planet actors, spawns them in waves around the player, tints the skybox when one is
 * destroyed, and builds cached quad-sphere meshes. A run starts with the authored tutorial planet
 * alone; destroying the last active planet grows WaveSize by one and rents that many planets at
 * sampled positions, pushed out of overlaps. Destroyed planets move to an exploding list that Tick
 * advances until their payload finishes, then rejoin the free queue. A run generation counter lets
 * spawning and destruction stop early when an event handler resets the run mid-call, and the tint
 * is applied to a runtime copy of the skybox material.
 */
using System;
using System.Collections.Generic;
using BelraLix;
using UnityEngine;
using VContainer;
using VContainer.Unity;
using Random = UnityEngine.Random;

namespace Mirarix
{
    public sealed class PlanetManager : MonoBehaviour, IStartable, IFixedTickable, ITickable, System.IDisposable, IRunReset
    {
        public WorldSettings Settings;
        public PlanetActor Prefab;
        /// <summary>
        /// Entry 0 must be the authored tutorial planet; InitializePool throws without it. Null
        /// entries are skipped.
        /// </summary>
        public PlanetActor[] ScenePlanets = System.Array.Empty<PlanetActor>();
        public PlanetMeshCache Meshes { get; } = new PlanetMeshCache();

        /// <summary>
        /// ActiveWaveLimit caps WaveSize and divides it in WaveProgress; Preallocated is the pool
        /// size filled at start, scene planets included.
        /// </summary>
        public const int ActiveWaveLimit = 64, Preallocated = 64;
        /// <summary>
        /// disabled holds planets RemoveDisabled took out of active until ReturnDisabled sends them
        /// back to the pool.
        /// </summary>
        readonly List<PlanetActor> active = new(), exploding = new(), disabled = new();
        readonly Queue<PlanetActor> free = new();
        /// <summary>
        /// Parallel lists filled for each non-null scene planet in order; as entry 0 is required,
        /// index 0 is the tutorial's authored pose and radius.
        /// </summary>
        readonly List<Vector3> starts = new();
        readonly List<Quaternion> rotations = new();
        readonly List<float> radii = new();
        IObjectResolver resolver;
        TimeManager clock;
        PlayerController player;
        GameplayScene scene;
        Transform pooled;
        bool menuSky = true;
        static readonly int NebulaShadow = Shader.PropertyToID("_ShadowColor");
        /// <summary>
        /// resetting and spawningWave block AdvanceWave during a reset or a wave spawn, so a
        /// re-entrant DestroyPlanet cannot start a second wave.
        /// </summary>
        bool initialized, disposed, resetting, spawningWave;
        /// <summary>
        /// Bumped by each ClearRun; AdvanceWave and DestroyPlanet copy it and stop if it changed,
        /// meaning a handler reset the run under them.
        /// </summary>
        uint runGeneration;
        Material tutorialMaterial, nebulaSource, nebulaRuntime;
        float nebulaElapsed;
        bool nebulaAnimating;
        PlayerSettings playerSettings;

        public PlanetActor TutorialPlanet => ScenePlanets is { Length: > 0 } ? ScenePlanets[0] : null;
        public int WaveSize { get; private set; }
        /// <summary>
        /// Point at which the Settings curves are sampled; WaveSize 16 gives 16 / 64 = 0.25.
        /// </summary>
        public float WaveProgress => Mathf.Clamp01(WaveSize / (float)ActiveWaveLimit);
        public float BatchSizeMultiplier => Settings.BatchSizeMultiplier.Evaluate(WaveProgress);
        public float SkullSpeedMultiplier => Settings.SkullSpeedMultiplier.Evaluate(WaveProgress);
        public float OrbitSpeedMultiplier => Settings.PlanetOrbitSpeedMultiplier.Evaluate(WaveProgress);
        public float SkullRetreatRemaining { get; private set; }
        public event Action<PlanetActor> PlanetDestroyed, PlanetSpawned;
        public event Action<PlanetImpact> PlanetContact;
        public IReadOnlyList<PlanetActor> Active => active;
        public int TotalCapacity { get; private set; }
        public PhysicsMaterial PlanetPhysicsMaterial { get; private set; }
        public AudioManager Audio { get; private set; }

        [Inject] public void Construct(IObjectResolver resolver, TimeManager clock, AudioManager audio, PlayerController player, GameplayScene scene, PlayerSettings playerSettings) { this.resolver = resolver; this.clock = clock; Audio = audio; this.player = player; this.scene = scene; this.playerSettings = playerSettings; }
        void IStartable.Start() { InitializePool(); }
        /// <summary>
        /// Idempotent and also called from Rent and ClearRun, so the pool exists even if those run
        /// before Start.
        /// </summary>
        void InitializePool()
        {
            if (initialized) return;
            if (!TutorialPlanet) throw new System.InvalidOperationException("Assign the authored tutorial planet as the first Scene Planets entry.");
            initialized = true;
            // Minimum friction combine with zero keeps contacts frictionless whatever the other
            // collider uses; Maximum bounce combine lets Settings.Bounce hold unless the other
            // bounces more.
            PlanetPhysicsMaterial = new PhysicsMaterial("MIRARIX planet contacts")
            {
                dynamicFriction = 0, staticFriction = 0, bounciness = Settings.Bounce,
                frictionCombine = PhysicsMaterialCombine.Minimum, bounceCombine = PhysicsMaterialCombine.Maximum
            };
            pooled = new GameObject("Planet pool").transform;
            pooled.SetParent(scene.GameplayRoot, false);
            foreach (PlanetActor planet in ScenePlanets)
                if (planet)
                {
                    starts.Add(planet.transform.position);
                    rotations.Add(planet.transform.rotation);
                    // Radius is half the world x scale; a scale of 4 gives radius 2.
                    radii.Add(planet.transform.lossyScale.x * 0.5f);
                    resolver.InjectGameObject(planet.gameObject);
                    // The current TotalCapacity becomes a unique pool index, which Contact uses to
                    // report each pair once.
                    planet.Prepare(this, TotalCapacity);
                    // Captured before Return so Activate can restore it when the tutorial is
                    // rented.
                    if (planet == TutorialPlanet) tutorialMaterial = planet.SurfaceRenderer.sharedMaterial;
                    planet.Return();
                    planet.transform.SetParent(pooled, true);
                    free.Enqueue(planet);
                    TotalCapacity++;
                }
            while (TotalCapacity < Preallocated) free.Enqueue(Create());
        }
        PlanetActor Create()
        {
            PlanetActor planet = resolver.Instantiate(Prefab, pooled, false);
            planet.Prepare(this, TotalCapacity);
            planet.Return();
            TotalCapacity++;
            return planet;
        }
        public PlanetActor Rent(Vector3 position, float radius, Quaternion rotation, bool grow = true)
        {
            InitializePool();
            return Activate(free.Count > 0 ? free.Dequeue() : Create(), position, radius, rotation, grow, false);
        }
        /// <summary>
        /// The planet is listed as active and separated before the sound and PlanetSpawned, so
        /// handlers find it in Active at its final position.
        /// </summary>
        PlanetActor Activate(PlanetActor planet, Vector3 position, float radius, Quaternion rotation, bool grow, bool tutorial)
        {
            planet.Rent(position, radius, rotation, grow, tutorial);
            active.Add(planet);
            if (tutorial && tutorialMaterial) planet.SurfaceRenderer.sharedMaterial = tutorialMaterial;
            if (grow) SeparateSpawn(planet);
            Audio.PlayAt(Settings.SpawnSound, planet.Body.position);
            PlanetSpawned?.Invoke(planet);
            return planet;
        }
        /// <summary>
        /// Scores the absolute gap between centre distance and radius, so points inside a planet
        /// count too: centre 3 away with radius 5 gives 2. Null when no live active planet
        /// qualifies.
        /// </summary>
        public PlanetActor FindNearestSurface(Vector3 point, PlanetActor exclude = null)
        {
            PlanetActor result = null;
            float best = float.PositiveInfinity;
            foreach (PlanetActor planet in active)
                if (planet && planet.IsAlive && planet != exclude)
                {
                    float distance = Mathf.Abs(Vector3.Distance(point, planet.Body.position) - planet.Radius);
                    if (distance < best) { best = distance; result = planet; }
                }
            return result;
        }
        /// <summary>
        /// Scores by the cosine between forward and the direction to each centre; a planet centred
        /// on the position scores 1. Ties keep the earlier planet.
        /// </summary>
        public PlanetActor FindMostAlignedPlanet(Vector3 position, Vector3 forward, PlanetActor exclude = null)
        {
            PlanetActor result = null;
            float best = float.NegativeInfinity;
            forward = forward.normalized;
            foreach (PlanetActor planet in active)
                if (planet && planet.IsAlive && planet != exclude)
                {
                    Vector3 offset = planet.Body.position - position;
                    float alignment = offset.sqrMagnitude > 0.000001f
                        ? Vector3.Dot(forward, offset.normalized)
                        : 1f;
                    if (alignment > best)
                    {
                        best = alignment;
                        result = planet;
                    }
                }
            return result;
        }
        public PlanetActor RentRandom(Vector3 playerPosition) => Rent(
            SampleSpawnPosition(playerPosition),
            Random.Range(Settings.Radius.x, Settings.Radius.y),
            Random.rotation);
        /// <summary>
        /// Picks a distance d from the origin within DistanceFromCenter, then a direction that
        /// keeps the point within DistanceFromPlayer of the player.
        /// </summary>
        public Vector3 SampleSpawnPosition(Vector3 playerPosition)
        {
            // Each range's x and y may come in either order and are clamped to be non-negative.
            float minCenter = Mathf.Max(0f, Mathf.Min(Settings.DistanceFromCenter.x, Settings.DistanceFromCenter.y));
            float maxCenter = Mathf.Max(minCenter, Mathf.Max(Settings.DistanceFromCenter.x, Settings.DistanceFromCenter.y));
            float minPlayer = Mathf.Max(0f, Mathf.Min(Settings.DistanceFromPlayer.x, Settings.DistanceFromPlayer.y));
            float maxPlayer = Mathf.Max(minPlayer, Mathf.Max(Settings.DistanceFromPlayer.x, Settings.DistanceFromPlayer.y));
            float playerDistance = playerPosition.magnitude;
            // Triangle inequality with player distance P: staying within maxPlayer needs P -
            // maxPlayer ≤ d ≤ P + maxPlayer, and staying at least minPlayer away needs d ≥
            // minPlayer - P.
            float minDistance = Mathf.Max(minCenter, minPlayer - playerDistance, playerDistance - maxPlayer);
            float maxDistance = Mathf.Min(maxCenter, playerDistance + maxPlayer);
            // No d satisfies both ranges, so only the centre range is kept.
            if (minDistance > maxDistance) return Random.onUnitSphere * Random.Range(minCenter, maxCenter);

            float distance = Random.Range(minDistance, maxDistance);
            // With the player or the point at the origin, every direction gives the same player
            // distance.
            if (playerDistance < 0.000001f || distance < 0.000001f) return Random.onUnitSphere * distance;

            Vector3 axis = playerPosition / playerDistance;
            // Crosses with right instead of up when the axis is nearly vertical, avoiding a
            // near-zero cross product.
            Vector3 basisU = Vector3.Cross(axis, Mathf.Abs(axis.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
            Vector3 basisV = Vector3.Cross(axis, basisU);
            // Law of cosines: |p - player|² = d² + P² - 2dP·cos θ bounds cos θ. With P = 10, d =
            // 10, minPlayer 5 and maxPlayer 20, minDot = (100 + 100 - 400) / 200 = -1 and maxDot =
            // (100 + 100 - 25) / 200 = 0.875, where the player distance is exactly 5.
            float minDot = Mathf.Clamp((distance * distance + playerDistance * playerDistance - maxPlayer * maxPlayer)
                                       / (2f * distance * playerDistance), -1f, 1f);
            float maxDot = Mathf.Clamp((distance * distance + playerDistance * playerDistance - minPlayer * minPlayer)
                                       / (2f * distance * playerDistance), -1f, 1f);
            // Uniform cos θ with uniform azimuth spreads points evenly over the allowed band of
            // the sphere of radius d.
            float dot = Random.Range(minDot, maxDot);
            float angle = Random.value * Mathf.PI * 2f;
            float ring = Mathf.Sqrt(Mathf.Max(0f, 1f - dot * dot));
            return distance * (axis * dot + (basisU * Mathf.Cos(angle) + basisV * Mathf.Sin(angle)) * ring);
        }
        void SeparateSpawn(PlanetActor planet)
        {
            // Flushes transform changes so the overlap query and ComputePenetration see current
            // positions.
            Physics.SyncTransforms();
            SphereCollider own = planet.GetComponent<SphereCollider>();
            // Only colliders in layer mask 512 are checked, and triggers are ignored.
            Collider[] hits = Physics.OverlapSphere(planet.Body.position, planet.Radius, 512,
                QueryTriggerInteraction.Ignore);
            Vector3 position = planet.Body.position;
            foreach (Collider other in hits)
            {
                // Skips the own collider, bodiless colliders, other colliders of the same body,
                // and anything not overlapping at the position moved to so far.
                if (other == own || !other.attachedRigidbody || other.attachedRigidbody == planet.Body
                    || !Physics.ComputePenetration(own, position, planet.Body.rotation, other, other.transform.position,
                        other.transform.rotation, out Vector3 direction, out float distance)) continue;
                // Moves by depth plus a full radius plus the non-negative skin: depth 0.5, radius
                // 2 and skin 0.1 move 2.6 along the separation direction.
                position += direction * (distance + planet.Radius + Mathf.Max(0f, Settings.SpawnSkin));
            }
            planet.SetSpawnPosition(position);
            Physics.SyncTransforms();
        }
        /// <summary>
        /// All planets go back to the free queue and WaveSize drops to 0, which blocks AdvanceWave
        /// until ResetRun sets it to 1.
        /// </summary>
        public void ClearRun()
        {
            ResetNebulaPalette();
            InitializePool();
            // Tells any DestroyPlanet or AdvanceWave further up the stack that their run is gone.
            runGeneration++;
            resetting = true;
            WaveSize = 0;
            SkullRetreatRemaining = 0f;
            try
            {
                ReturnDisabled();
                // Walked backwards because Return removes from the list being walked.
                for (int i = active.Count - 1; i >= 0; i--) Return(active[i]);
                for (int i = exploding.Count - 1; i >= 0; i--) Return(exploding[i]);
            }
            finally { resetting = false; }
        }
        public void ResetRun()
        {
            ClearRun();
            resetting = true;
            WaveSize = 1;
            try
            {
                // Cycles the queue once, dropping the tutorial so it can't also be rented at
                // random; the others keep their order.
                for (int count = free.Count, i = 0; i < count; i++) { PlanetActor planet = free.Dequeue(); if (planet != TutorialPlanet) free.Enqueue(planet); }
                // Returns at its authored pose without growth or separation, and with its captured
                // material.
                Activate(TutorialPlanet, starts[0], radii[0], rotations[0], false, true);
            }
            finally { resetting = false; }
        }
        void AdvanceWave()
        {
            // WaveSize 0 means no run is under way.
            if (disposed || resetting || spawningWave || WaveSize == 0 || active.Count != 0 || !player.IsAlive) return;
            // After the tutorial wave of 1, the next wave spawns 2, up to 64.
            WaveSize = Mathf.Min(WaveSize + 1, ActiveWaveLimit);
            uint generation = runGeneration;
            Vector3 playerPosition = player.Body.position;
            spawningWave = true;
            try
            {
                for (int i = 0; i < WaveSize; i++)
                {
                    // Stops if a PlanetSpawned handler reset the run or the manager was disposed.
                    if (generation != runGeneration || disposed) break;
                    RentRandom(playerPosition);
                }
            }
            finally { spawningWave = false; }
        }
        /// <summary>
        /// Planets whose GameObject was destroyed leave the lists but are not re-queued.
        /// </summary>
        void Return(PlanetActor planet)
        {
            active.Remove(planet);
            exploding.Remove(planet);
            if (!planet) return;
            planet.Return();
            free.Enqueue(planet);
        }
        public void DestroyPlanet(PlanetActor planet)
        {
            // Only active planets pass, so repeat calls or calls for exploding or pooled planets
            // do nothing.
            if (!active.Remove(planet)) return;
            uint generation = runGeneration;
            Vector3 center = planet.Body.position;
            planet.BeginDestruction();
            exploding.Add(planet);
            RestartNebulaPalette();
            Vector3 offset = player.Body.position - center;
            // Distance 5 with ExplosionRange 20 samples ExplosionDistance at 0.25; beyond the
            // range gives 1, and the 0.001 floor avoids division by zero.
            float t = Mathf.Clamp01(offset.magnitude / Mathf.Max(0.001f, Settings.ExplosionRange));
            SkullRetreatRemaining = Mathf.Max(0f, Settings.SkullRetreatDuration);
            PlanetDestroyed?.Invoke(planet);
            // A PlanetDestroyed handler may have reset the run; the push, sound and wave would
            // then belong to a gone run.
            if (generation != runGeneration || disposed) return;
            // A player exactly at the centre gets a zero direction and no push.
            player.AddVelocity(offset.normalized
                               * (Settings.ExplosionImpulse * Settings.ExplosionDistance.Evaluate(t)));
            Audio.PlayAt(Settings.DestructionSound, center);
            AdvanceWave();
        }
        /// <summary>
        /// Leaves active at once, so it stops counting toward the empty-board check, while the
        /// Return waits for the next Tick or ClearRun.
        /// </summary>
        internal void RemoveDisabled(PlanetActor planet)
        {
            if (disposed || !active.Remove(planet)) return;
            disabled.Add(planet);
        }
        void ReturnDisabled()
        {
            foreach (PlanetActor planet in disabled) Return(planet);
            disabled.Clear();
        }
        internal void Contact(PlanetActor a, PlanetActor b, Collision collision, bool entered)
        {
            // Both planets report the same collision; with indices 3 and 7 the call from 3 goes on
            // and the one from 7 returns.
            if (a.PoolIndex > b.PoolIndex) return;
            // Falls back to the midpoint of the centres when no contact points are given.
            Vector3 point = collision.contactCount > 0
                ? collision.GetContact(0).point
                : (a.Body.position + b.Body.position) * 0.5f;
            float speed = collision.relativeVelocity.magnitude;
            PlanetContact?.Invoke(new PlanetImpact(a, b, point, speed));
            // PlanetContact fires on every report, the sound only on entry at or above the minimum
            // speed.
            if (entered && speed >= Settings.CollisionSoundMinimumSpeed) Audio.PlayAt(Settings.CollisionSound, point);
        }

        public void FixedTick()
        {
            // Nothing moves and the retreat timer holds while paused or debug frozen.
            if (disposed || clock.IsPausedOrDebugFrozen) return;
            SkullRetreatRemaining = Mathf.Max(0f, SkullRetreatRemaining - Time.fixedDeltaTime);
            // Re-read every step so a changed Settings.Bounce takes effect at once.
            PlanetPhysicsMaterial.bounciness = Settings.Bounce;
            foreach (PlanetActor planet in active)
                if (planet) planet.Drive(Time.fixedDeltaTime);
        }
        /// <summary>
        /// A change cancels any running tint and applies the new baseline; the same state only
        /// reapplies the baseline when no tint runs.
        /// </summary>
        public void SetMenuSky(bool menu)
        {
            if (menuSky != menu)
            {
                menuSky = menu;
                ResetNebulaPalette();
                return;
            }
            if (!nebulaAnimating) ApplyNebulaBaseline();
        }
        /// <summary>
        /// If the skybox is no longer the runtime copy, the old copy is released and the new
        /// skybox, when it has the shadow property, is copied and swapped in so colour changes
        /// never touch the shared asset; false when unusable.
        /// </summary>
        bool EnsureNebulaMaterial()
        {
            Material current = RenderSettings.skybox;
            if (nebulaRuntime && current == nebulaRuntime) return true;
            ReleaseNebulaMaterial();
            if (!current || !current.HasProperty(NebulaShadow)) return false;
            nebulaSource = current;
            nebulaRuntime = new Material(current)
            {
                name = current.name + " (runtime)",
                hideFlags = HideFlags.DontSave
            };
            RenderSettings.skybox = nebulaRuntime;
            return true;
        }
        void ApplyNebulaBaseline()
        {
            if (!EnsureNebulaMaterial()) return;
            Color target = menuSky ? playerSettings.MainMenuNebulaShadowColor : playerSettings.GameplayNebulaShadowColor;
            if (nebulaRuntime.GetColor(NebulaShadow) != target) nebulaRuntime.SetColor(NebulaShadow, target);
        }
        /// <summary>
        /// Without a positive duration, a gradient or a usable skybox it falls back to the
        /// baseline.
        /// </summary>
        void RestartNebulaPalette()
        {
            if (Settings.NebulaShadowDuration <= 0f || Settings.NebulaShadowGradient == null
                                                     || !EnsureNebulaMaterial())
            {
                ResetNebulaPalette();
                return;
            }
            nebulaAnimating = true;
            nebulaElapsed = 0f;
            nebulaRuntime.SetColor(NebulaShadow, Settings.NebulaShadowGradient.Evaluate(0f));
        }
        /// <summary>
        /// Duration 2 and elapsed 0.5 sample the gradient at 0.25; reaching the duration restores
        /// the baseline.
        /// </summary>
        void TickNebulaPalette(float dt)
        {
            if (!EnsureNebulaMaterial()) return;
            nebulaElapsed += dt;
            float duration = Mathf.Max(0f, Settings.NebulaShadowDuration);
            if (nebulaElapsed >= duration || Settings.NebulaShadowGradient == null) { ResetNebulaPalette(); return; }
            nebulaRuntime.SetColor(
                NebulaShadow,
                Settings.NebulaShadowGradient.Evaluate(Mathf.Clamp01(nebulaElapsed / duration)));
        }
        void ResetNebulaPalette()
        {
            nebulaAnimating = false;
            nebulaElapsed = 0f;
            ApplyNebulaBaseline();
        }
        void ReleaseNebulaMaterial()
        {
            if (nebulaRuntime)
            {
                // The original is restored only if the copy is still in use.
                if (RenderSettings.skybox == nebulaRuntime) RenderSettings.skybox = nebulaSource;
                Destroy(nebulaRuntime);
            }
            nebulaRuntime = nebulaSource = null;
        }
        /// <summary>
        /// Disabled planets are returned and the baseline reapplied even while paused; tint and
        /// explosions advance only while running.
        /// </summary>
        public void Tick()
        {
            if (disposed) return;
            ReturnDisabled();
            if (!nebulaAnimating) ApplyNebulaBaseline();
            if (clock.IsPausedOrDebugFrozen) return;
            if (nebulaAnimating) TickNebulaPalette(Time.deltaTime);
            // Backwards because Return removes from exploding; missing planets and those whose
            // payload finished go back to the pool.
            for (int i = exploding.Count - 1; i >= 0; i--)
            {
                PlanetActor planet = exploding[i];
                if (planet) planet.TickDestruction(Time.deltaTime);
                if (!planet || planet.PayloadFinished) Return(planet);
            }
        }
        public void Dispose()
        {
            disposed = true;
            ReleaseNebulaMaterial();
            Meshes.Dispose();
            if (PlanetPhysicsMaterial) Destroy(PlanetPhysicsMaterial);
        }
    }

    /// <summary>
    /// Builds quad-sphere meshes of diameter one, cached per subdivision level.
    /// </summary>
    public sealed class PlanetMeshCache : System.IDisposable
    {
        readonly Dictionary<int, Mesh> meshes = new();
        static readonly Vector3[] faces =
            { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };

        public Mesh Get(int subdivision)
        {
            // Clamping means at most seven meshes are ever built, each once.
            subdivision = Mathf.Clamp(subdivision, 0, 6);
            if (meshes.TryGetValue(subdivision, out Mesh cached)) return cached;
            // Cells per face edge double each level: 2 at level 0, 128 at level 6.
            int divisions = 2 << subdivision;
            int verticesPerEdge = divisions + 1;
            int vertexCount = verticesPerEdge * verticesPerEdge;
            // Each face keeps its own edge vertices, so seams are duplicated with their own UVs.
            Vector3[] vertices = new Vector3[6 * vertexCount], normals = new Vector3[vertices.Length];
            Vector2[] uvs = new Vector2[vertices.Length];
            int[] quadIndices = new int[6 * divisions * divisions * 4];
            int primitive = 0;
            for (int face = 0; face < 6; face++)
            {
                Vector3 normal = faces[face];
                // Rotating the components gives an in-plane axis, e.g. (1,0,0) gives (0,0,1); the
                // cross product gives the third.
                Vector3 rightAxis = new Vector3(normal.y, normal.z, normal.x);
                Vector3 upAxis = Vector3.Cross(normal, rightAxis);
                for (int j = 0; j <= divisions; j++)
                    for (int i = 0; i <= divisions; i++)
                    {
                        Vector2 uv = new Vector2(i / (float)divisions, j / (float)divisions);
                        // UV 0..1 is remapped to -1..1 to span the whole cube face.
                        Vector3 point = Spherify(normal
                            + (uv.x * 2f - 1f) * rightAxis + (uv.y * 2f - 1f) * upAxis);
                        int vertex = face * vertexCount + j * verticesPerEdge + i;
                        // Spherify yields unit-length points, so halving gives radius 0.5 and the
                        // normal is the direction.
                        vertices[vertex] = point * 0.5f;
                        normals[vertex] = point.normalized;
                        uvs[vertex] = uv;
                        // The last row and column only supply corners for the cells before them.
                        if (i == divisions || j == divisions) continue;
                        // Unity's front faces in a left-handed coordinate system.
                        quadIndices[primitive++] = vertex;
                        quadIndices[primitive++] = vertex + 1;
                        quadIndices[primitive++] = vertex + verticesPerEdge + 1;
                        quadIndices[primitive++] = vertex + verticesPerEdge;
                    }
            }
            // Level 6 has 6 × 129² = 99,846 vertices, too many for 16-bit indices; level 5 has
            // 25,350 and fits UInt16.
            Mesh mesh = new Mesh
            {
                name = "Planet quad sphere " + subdivision,
                indexFormat = vertices.Length > ushort.MaxValue ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16,
                vertices = vertices,
                normals = normals,
                uv = uvs
            };
            mesh.SetIndices(quadIndices, MeshTopology.Quads, 0);
            meshes.Add(subdivision, mesh);
            return mesh;
        }

        /// <summary>
        /// Maps a point on the side-2 cube onto the unit sphere: (1, 0, 0) stays put and (1, 1, 1)
        /// becomes about (0.577, 0.577, 0.577).
        /// </summary>
        static Vector3 Spherify(Vector3 p)
        {
            float x2 = p.x * p.x, y2 = p.y * p.y, z2 = p.z * p.z;
            return new Vector3(
                p.x * Mathf.Sqrt(1f - (y2 + z2) * 0.5f + y2 * z2 / 3f),
                p.y * Mathf.Sqrt(1f - (z2 + x2) * 0.5f + z2 * x2 / 3f),
                p.z * Mathf.Sqrt(1f - (x2 + y2) * 0.5f + x2 * y2 / 3f));
        }

        /// <summary>
        /// Emptying the dictionary lets a later Get build fresh meshes.
        /// </summary>
        public void Dispose()
        {
            foreach (Mesh mesh in meshes.Values) if (mesh) UnityEngine.Object.Destroy(mesh);
            meshes.Clear();
        }
    }
}
