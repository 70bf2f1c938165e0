/*
 * Pools and drives the enemies: one spawner per active planet, plus a population of skulls that
 * chase the player. Start builds the root transforms and prewarms the pools, then follows planet
 * spawn and destroy events so planets gain and lose spawners. A killed actor moves from its live
 * collection to a dying list, and Tick returns it to its pool once its death payload has finished.
 * FixedTick hashes skulls into a grid and steers each one by flocking toward the player, or pushes
 * them all away while a retreat is running. PostLateTick turns skull visuals toward the camera,
 * and ResetRun returns every live and dying actor to the pools.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using VContainer;
using VContainer.Unity;

namespace Mirarix
{
    /// <summary>
    /// Construct must run before the Start entry point, because Start reads scene, planets and
    /// resolver.
    /// </summary>
    public sealed class EnemyManager : MonoBehaviour, IStartable, ITickable, IFixedTickable, IPostLateTickable, IRunReset, IDisposable
    {
        public Spawner SpawnerPrefab;
        public Skull SkullPrefab;
        [Tooltip("Alternate skull visual, selected with equal probability when both prefabs are assigned.")]
        public Skull WeakSkullPrefab;
        [Min(0)] public int PrewarmSpawners = 8;
        [Tooltip("Total skull prewarm count, shared across the assigned skull prefabs. Pools grow as needed.")]
        [Min(0)] public int PrewarmSkulls = 32;

        /// <summary>
        /// Holds at most one spawner per planet; AddPlanet checks for an existing key and
        /// KillSpawner removes the entry before the planet is destroyed.
        /// </summary>
        readonly Dictionary<PlanetActor, Spawner> spawners = new();
        readonly List<Skull> skulls = new();
        readonly List<Skull> dyingSkulls = new();
        readonly List<Spawner> dyingSpawners = new();
        /// <summary>
        /// Holds one free queue per prefab, keyed by the prefab asset stored in Skull.PoolPrefab,
        /// so a returned skull goes back to the queue it was created for.
        /// </summary>
        readonly Dictionary<Skull, Queue<Skull>> freeSkulls = new();
        readonly Queue<Spawner> freeSpawners = new();
        /// <summary>
        /// A spatial hash from grid cell to the skulls in it, rebuilt each FixedTick; neighborLists
        /// keeps emptied cell lists for reuse so rebuilding does not allocate new lists.
        /// </summary>
        readonly Dictionary<Vector3Int, List<Skull>> neighbors = new();
        readonly Stack<List<Skull>> neighborLists = new();
        /// <summary>
        /// Starting at infinity means the first time a skull comes within range, the warning plays
        /// at once with no cooldown wait.
        /// </summary>
        float proximityElapsed = float.PositiveInfinity;
        PlanetManager planets;
        TimeManager clock;
        IObjectResolver resolver;
        PlayerContext context;
        GameplayScene scene;
        Transform skullRoot;
        PlayerProgression progression;

        public PlayerController Player { get; private set; }
        public AudioManager Audio { get; private set; }
        public float BatchSizeMultiplier => planets.BatchSizeMultiplier;
        public float SkullSpeedMultiplier => planets.SkullSpeedMultiplier;
        public IReadOnlyList<Skull> Skulls => skulls;
        public IReadOnlyDictionary<PlanetActor, Spawner> Spawners => spawners;
        internal Transform SpawnerRoot { get; private set; }

        [Inject]
        public void Construct(PlayerController player, AudioManager audio, PlanetManager planets, TimeManager clock,
            IObjectResolver resolver, PlayerContext context, GameplayScene scene, PlayerProgression progression)
        {
            Player = player; Audio = audio; this.planets = planets; this.clock = clock;
            this.resolver = resolver; this.context = context; this.scene = scene; this.progression = progression;
        }

        void IStartable.Start()
        {
            skullRoot = new GameObject("Skulls").transform;
            skullRoot.SetParent(scene.GameplayRoot, false);
            SpawnerRoot = new GameObject("Spawners").transform;
            SpawnerRoot.SetParent(scene.GameplayRoot, false);

            if (SpawnerPrefab)
                for (int i = 0; i < PrewarmSpawners; i++)
                    freeSpawners.Enqueue(CreateSpawner());

            // Splits the prewarm count between the prefabs. With both assigned and 33 requested,
            // 16 are weak and 17 normal; with only the weak prefab, all go weak. A missing prefab
            // makes its PrewarmSkullPool call return early.
            int weakCount = WeakSkullPrefab ? (SkullPrefab ? PrewarmSkulls / 2 : PrewarmSkulls) : 0;
            PrewarmSkullPool(SkullPrefab, PrewarmSkulls - weakCount);
            PrewarmSkullPool(WeakSkullPrefab, weakCount);

            // Existing planets are added after subscribing, and AddPlanet's duplicate check keeps
            // a planet reported both ways to one spawner.
            planets.PlanetSpawned += AddPlanet;
            planets.PlanetDestroyed += RemovePlanet;
            foreach (PlanetActor planet in planets.Active)
                AddPlanet(planet);
        }

        Spawner CreateSpawner()
        {
            Spawner spawner = resolver.Instantiate(SpawnerPrefab, SpawnerRoot);
            spawner.Prepare(this);
            spawner.gameObject.SetActive(false);
            return spawner;
        }

        Queue<Skull> GetSkullPool(Skull prefab)
        {
            if (!freeSkulls.TryGetValue(prefab, out Queue<Skull> pool)) { pool = new Queue<Skull>(); freeSkulls.Add(prefab, pool); }
            return pool;
        }

        void PrewarmSkullPool(Skull prefab, int count)
        {
            if (!prefab) return;
            Queue<Skull> pool = GetSkullPool(prefab);
            for (int i = 0; i < count; i++) pool.Enqueue(CreateSkull(prefab));
        }

        Skull CreateSkull(Skull prefab)
        {
            Skull skull = resolver.Instantiate(prefab, skullRoot);
            // PoolPrefab is set before the skull is ever returned, so Return(Skull) can find the
            // right queue.
            skull.PoolPrefab = prefab;
            skull.Prepare(this);
            skull.gameObject.SetActive(false);
            return skull;
        }

        void AddPlanet(PlanetActor planet)
        {
            if (!SpawnerPrefab || !planet || spawners.ContainsKey(planet)) return;
            Spawner spawner = freeSpawners.Count > 0 ? freeSpawners.Dequeue() : CreateSpawner();
            // A tutorial planet gets a fixed placement near the player spawn and never emits;
            // other planets get a random direction.
            Vector3 normal = planet.IsTutorial ? TutorialNormal(planet) : UnityEngine.Random.onUnitSphere;
            spawners.Add(planet, spawner);
            spawner.Rent(planet, normal, !planet.IsTutorial && SpawnerPrefab.EmissionEnabled);
        }

        /// <summary>
        /// Rotates the spawn point's radial direction forward over the surface by an arc of
        /// TutorialSpawnerDistance. The angle is arc divided by radius, in radians; for example, 10
        /// on a radius-20 planet gives 0.5 rad, about 28.6 degrees.
        /// </summary>
        Vector3 TutorialNormal(PlanetActor planet)
        {
            Transform spawn = context.Spawn;
            Vector3 radial = (spawn.position - planet.Body.position).normalized;
            // If the spawn sits at the planet centre, the planet's up axis is used as the radial
            // direction.
            if (radial.sqrMagnitude < 0.000001f) radial = planet.transform.up;
            Vector3 direction = Vector3.ProjectOnPlane(spawn.forward, radial).normalized;
            // Fallbacks for a spawn forward parallel to the radial: try its right axis, then any
            // axis perpendicular to the radial.
            if (direction.sqrMagnitude < 0.000001f) direction = Vector3.ProjectOnPlane(spawn.right, radial).normalized;
            if (direction.sqrMagnitude < 0.000001f)
                direction = Vector3.Cross(radial, Mathf.Abs(radial.x) < 0.9f ? Vector3.right : Vector3.forward).normalized;
            Vector3 world = Quaternion.AngleAxis(
                planets.Settings.TutorialSpawnerDistance / Mathf.Max(0.05f, planet.Radius) * Mathf.Rad2Deg,
                Vector3.Cross(radial, direction).normalized) * radial;
            // Converts the world direction into the planet body's local frame before it is handed
            // to the spawner.
            return Quaternion.Inverse(planet.Body.rotation) * world;
        }

        void RemovePlanet(PlanetActor planet)
        {
            // While a retreat is active, losing a planet also redirects every live skull away from
            // the player right away.
            if (planets.SkullRetreatRemaining > 0f) RetreatSkulls();
            if (!spawners.TryGetValue(planet, out Spawner spawner)) return;
            spawners.Remove(planet);
            Return(spawner);
        }

        public Skull SpawnSkull(Vector3 position, Vector3 direction)
        {
            Skull prefab = SkullPrefab;
            // With both prefabs, each spawn picks weak or normal with a 50/50 roll; with only one
            // assigned, that one is always used.
            if (WeakSkullPrefab && (!prefab || UnityEngine.Random.value < 0.5f)) prefab = WeakSkullPrefab;
            if (!prefab) return null;
            Queue<Skull> pool = GetSkullPool(prefab);
            Skull skull = pool.Count > 0 ? pool.Dequeue() : CreateSkull(prefab);
            // During a retreat, a new skull launches straight away from the player's centre of
            // mass instead of along the given direction.
            if (planets.SkullRetreatRemaining > 0f)
            {
                direction = position - Player.Body.worldCenterOfMass;
                if (direction.sqrMagnitude < 0.000001f) direction = Player.Up;
            }
            skulls.Add(skull);
            skull.Rent(position, direction);
            return skull;
        }

        /// <summary>
        /// Returns the live skull whose centre of mass is nearest, or null. Because best starts at
        /// range squared, only skulls within range count, and on a tie the later skull in the list
        /// wins.
        /// </summary>
        internal Skull FindClosestSkull(Vector3 position, float range)
        {
            if (range <= 0f) return null;
            Skull closest = null;
            float best = range * range;
            foreach (Skull skull in skulls)
            {
                if (!skull || !skull.IsAlive) continue;
                float sqrDistance = (skull.Body.worldCenterOfMass - position).sqrMagnitude;
                if (sqrDistance <= best) { best = sqrDistance; closest = skull; }
            }
            return closest;
        }

        internal void KillSpawner(Spawner actor)
        {
            PlanetActor planet = actor.Planet;
            // Removing the map entry first makes a repeated kill a no-op. If destroying the planet
            // then raises PlanetDestroyed, RemovePlanet finds no entry and does not pool the dying
            // spawner.
            if (!planet || !spawners.Remove(planet)) return;
            actor.BeginDeath();
            dyingSpawners.Add(actor);
            if (progression.HasSpawnerKillExplosion) ExplodeNearbySkulls(progression.SpawnerKillExplosionRadius);
            progression.GainSpawnerExperience();
            if (planet.IsAlive) planet.DestroyPlanet();
        }

        void ExplodeNearbySkulls(float radius)
        {
            if (radius <= 0f) return;
            Vector3 center = Player.Body.worldCenterOfMass;
            float radiusSquared = radius * radius;
            // Iterates backward because damage equal to health sends the skull through KillSkull,
            // which removes it from this list mid-loop.
            for (int i = skulls.Count - 1; i >= 0; i--)
            {
                Skull skull = skulls[i];
                if (!skull || !skull.IsAlive || (skull.Body.worldCenterOfMass - center).sqrMagnitude > radiusSquared) continue;
                skull.ReceiveDamage(skull.Health);
            }
        }

        internal void KillSkull(Skull actor)
        {
            // Skulls already removed, dying or pooled, are ignored, so repeated kill calls are
            // harmless.
            if (!skulls.Remove(actor)) return;
            actor.BeginDeath();
            dyingSkulls.Add(actor);
        }

        void Return(Spawner actor)
        {
            actor.ReturnToPool();
            // Puts the spawner back under SpawnerRoot, keeping its world pose, before it is queued
            // again.
            actor.transform.SetParent(SpawnerRoot, true);
            freeSpawners.Enqueue(actor);
        }

        void Return(Skull actor)
        {
            actor.ReturnToPool();
            GetSkullPool(actor.PoolPrefab).Enqueue(actor);
        }

        public void Tick()
        {
            if (clock.IsPausedOrDebugFrozen) return;
            UpdateProximityWarning(Time.deltaTime);
            foreach (KeyValuePair<PlanetActor, Spawner> pair in spawners) pair.Value.Tick(Time.deltaTime);
            // Both dying lists are walked backward so RemoveAt does not shift entries not yet
            // visited.
            for (int i = dyingSkulls.Count - 1; i >= 0; i--)
                if (dyingSkulls[i].PayloadFinished) { Return(dyingSkulls[i]); dyingSkulls.RemoveAt(i); }
            for (int i = dyingSpawners.Count - 1; i >= 0; i--)
                if (dyingSpawners[i].PayloadFinished) { Return(dyingSpawners[i]); dyingSpawners.RemoveAt(i); }
        }

        /// <summary>
        /// Plays the warning sound with a cooldown that depends on how near the closest skull is.
        /// For example, with distances (2, 10), cooldowns (0.2, 1), no curve and the nearest skull
        /// at 6, progress is 0.5 and the cooldown is 0.6 s.
        /// </summary>
        void UpdateProximityWarning(float dt)
        {
            if (!Player.IsAlive) return;
            // Elapsed time keeps growing even while no skull is close, so a skull that arrives
            // after a quiet spell can warn at once.
            proximityElapsed += dt;

            PlayerSettings settings = Player.Settings;
            if (settings.EnemyTooCloseSfx.IsNull) return;

            float nearest = float.PositiveInfinity;
            Vector3 center = Player.Body.worldCenterOfMass;
            foreach (Skull skull in skulls)
                nearest = Mathf.Min(nearest, Vector3.Distance(center, skull.Body.worldCenterOfMass));

            // The range may be given in either order; far is never less than near, and both are at
            // least 0.
            float near = Mathf.Max(0f, Mathf.Min(settings.EnemyCloseDistance.x, settings.EnemyCloseDistance.y));
            float far = Mathf.Max(near, Mathf.Max(settings.EnemyCloseDistance.x, settings.EnemyCloseDistance.y));
            if (nearest > far) return;

            // When near equals far, progress is 0, so the cooldown uses the first value.
            float progress = far > near ? Mathf.InverseLerp(near, far, nearest) : 0f;
            float curved = settings.EnemyCloseCooldownCurve == null ? progress : Mathf.Clamp01(settings.EnemyCloseCooldownCurve.Evaluate(progress));
            float cooldown = Mathf.Lerp(Mathf.Max(0f, settings.EnemyCloseCooldown.x), Mathf.Max(0f, settings.EnemyCloseCooldown.y), curved);
            if (proximityElapsed < cooldown) return;

            proximityElapsed = 0f;
            PlayerController.PlaySfx(settings.EnemyTooCloseSfx);
        }

        void RetreatSkulls()
        {
            Vector3 center = Player.Body.worldCenterOfMass;
            foreach (Skull skull in skulls) skull.RetreatFrom(center);
        }

        public void FixedTick()
        {
            if (clock.IsPausedOrDebugFrozen || !Player.IsAlive || skulls.Count == 0) return;
            // A retreat replaces flocking entirely on every physics step while it lasts.
            if (planets.SkullRetreatRemaining > 0f) { RetreatSkulls(); return; }
            foreach (KeyValuePair<Vector3Int, List<Skull>> pair in neighbors)
            {
                pair.Value.Clear();
                neighborLists.Push(pair.Value);
            }
            neighbors.Clear();
            // The cell size is the largest flock range among all skulls, at least 0.01, so any
            // neighbour in range lies within the surrounding 3x3x3 cells.
            float cellSize = 0.01f;
            foreach (Skull skull in skulls) cellSize = Mathf.Max(cellSize, Mathf.Max(skull.FlockNeighborDistance, skull.FlockSeparationDistance));
            foreach (Skull skull in skulls)
            {
                // Velocities are snapshotted before any skull steers, so every skull reads the
                // same step's data no matter the update order.
                skull.FlockVelocity = skull.Body.linearVelocity;
                skull.FlockRadius = skull.CollisionRadius;
                Vector3Int key = Cell(skull.Body.position, cellSize);
                if (!neighbors.TryGetValue(key, out List<Skull> list)) { list = neighborLists.Count > 0 ? neighborLists.Pop() : new List<Skull>(); neighbors.Add(key, list); }
                list.Add(skull);
            }
            foreach (Skull self in skulls)
            {
                Vector3 position = self.Body.position;
                // Aims at the middle of the player's capsule rather than its feet.
                Vector3 toPlayer = Player.Body.position + Player.Up * (Player.Capsule.height * 0.5f) - position;
                float speed = Mathf.Max(0f, self.CurrentSpeed);
                Vector3 selfVelocity = self.FlockVelocity;
                // Pursuit, like alignment, is a velocity difference: desired velocity minus
                // current velocity.
                Vector3 pursuit = toPlayer.normalized * speed - selfVelocity;
                Vector3 alignmentSum = Vector3.zero, cohesionSum = Vector3.zero, repulsion = Vector3.zero;
                int neighborCount = 0;
                float alignmentDistance = self.FlockNeighborDistance;
                float separationDistance = self.FlockSeparationDistance;
                float flockDistance = Mathf.Max(alignmentDistance, separationDistance);
                Vector3Int cell = Cell(position, cellSize);
                for (int x = -1; x <= 1; x++)
                for (int y = -1; y <= 1; y++)
                for (int z = -1; z <= 1; z++)
                    if (neighbors.TryGetValue(cell + new Vector3Int(x, y, z), out List<Skull> list))
                    foreach (Skull other in list)
                    {
                        if (other == self) continue;
                        Vector3 away = position - other.Body.position;
                        float sqrDistance = away.sqrMagnitude;
                        // Skips others beyond the larger of the two ranges; each range is then
                        // tested on its own.
                        if (sqrDistance > flockDistance * flockDistance) continue;
                        if (alignmentDistance > 0f && sqrDistance <= alignmentDistance * alignmentDistance)
                        {
                            alignmentSum += other.FlockVelocity;
                            cohesionSum += other.Body.position;
                            neighborCount++;
                        }
                        // Push strength ramps from 0 at the separation range to 1 once the
                        // colliders touch. For example, with a range of 2 and combined radii of 1,
                        // a distance of 1.5 gives 0.5; coincident centres are skipped to avoid
                        // dividing by zero.
                        if (separationDistance > 0f && sqrDistance < separationDistance * separationDistance && sqrDistance > 0.000001f)
                        {
                            float distance = Mathf.Sqrt(sqrDistance);
                            float radii = self.FlockRadius + other.FlockRadius;
                            float overlapRange = Mathf.Max(0.001f, separationDistance - radii);
                            float strength = Mathf.Clamp01((separationDistance - distance) / overlapRange);
                            repulsion += (away / distance) * strength;
                        }
                    }
                Vector3 alignment = Vector3.zero, cohesion = Vector3.zero;
                if (neighborCount > 0)
                {
                    // Alignment steers toward the neighbours' average velocity, capped at speed.
                    // Cohesion steers toward their centroid, scaled by the steering response rate
                    // and capped at speed.
                    alignment = Vector3.ClampMagnitude(alignmentSum / neighborCount, speed) - selfVelocity;
                    cohesion = Vector3.ClampMagnitude((cohesionSum / neighborCount - position) * self.SteeringResponseRate, speed);
                }
                // The summed push is capped to unit length before scaling, so crowding cannot
                // exceed one speed's worth of repulsion.
                repulsion = Vector3.ClampMagnitude(repulsion, 1f) * speed;
                Vector3 avoidance = Vector3.zero;
                // Only planets whose surface is nearer than the preferred distance push outward,
                // harder the closer the skull gets. The push fades as the player gets closer: with
                // a preferred distance of 5, a surface distance of 1 and the player 2.5 away, the
                // push is 0.8 × 0.5 = 0.4.
                foreach (PlanetActor planet in planets.Active)
                {
                    Vector3 away = position - planet.Body.position;
                    float centerDistance = away.magnitude;
                    float surfaceDistance = centerDistance - planet.Radius;
                    if (surfaceDistance >= self.PreferredSurfaceDistance) continue;
                    float playerDistance = Mathf.Clamp01(toPlayer.magnitude / Mathf.Max(0.01f, self.PreferredSurfaceDistance));
                    avoidance += (centerDistance > 0.0001f ? away / centerDistance : Player.Up) * playerDistance * (1f - Mathf.Clamp01(surfaceDistance / Mathf.Max(0.01f, self.PreferredSurfaceDistance)));
                }
                // The weighted sum is a velocity correction; Steer turns it into an
                // acceleration-limited change.
                self.Steer(pursuit * self.FlockPursuitWeight + alignment * self.FlockAlignmentWeight + cohesion * self.FlockCohesionWeight + repulsion * self.FlockSeparationWeight + avoidance * speed * self.PlanetAvoidanceWeight, Time.fixedDeltaTime);
            }
        }

        public void PostLateTick()
        {
            Transform cameraTransform = context.Camera.Cmain.transform;
            Vector3 cameraPosition = cameraTransform.position;
            Vector3 cameraUp = cameraTransform.up;
            foreach (Skull skull in skulls)
            {
                // Skulls without a separate visual measure the camera direction from their root
                // transform.
                Transform visual = skull.Visual ? skull.Visual.transform : skull.transform;
                skull.FacePlayer(cameraPosition - visual.position, cameraUp);
            }
        }

        /// <summary>
        /// Floor keeps negative coordinates in the right cell: -0.5 with size 1 maps to -1, not 0.
        /// </summary>
        static Vector3Int Cell(Vector3 position, float size) => new(
            Mathf.FloorToInt(position.x / size), Mathf.FloorToInt(position.y / size), Mathf.FloorToInt(position.z / size));

        /// <summary>
        /// Returns every live and dying actor to its pool and clears the lists after each loop,
        /// since Return does not touch them. The proximity timer is reset to infinity, as at
        /// startup.
        /// </summary>
        public void ResetRun()
        {
            proximityElapsed = float.PositiveInfinity;
            foreach (KeyValuePair<PlanetActor, Spawner> pair in spawners) Return(pair.Value);
            spawners.Clear();
            foreach (Spawner spawner in dyingSpawners) Return(spawner);
            dyingSpawners.Clear();
            foreach (Skull skull in skulls) Return(skull);
            skulls.Clear();
            foreach (Skull skull in dyingSkulls) Return(skull);
            dyingSkulls.Clear();
        }
        /// <summary>
        /// Unsubscribes from the same planet events that Start subscribed to.
        /// </summary>
        public void Dispose()
        {
            planets.PlanetSpawned -= AddPlanet;
            planets.PlanetDestroyed -= RemovePlanet;
        }
    }
}
