using System.Linq;
using FMOD.Studio;
using FMODUnity;
using Mirarix;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    /// <summary>Jobs of 001_Mirarix (the game) that run with what is in the build.</summary>
    public class MirarixTests
    {
        /// <summary>
        /// The test registers its own scene factories under this path and does not use MainScene's.
        /// </summary>
        const string BootstrapScenePath = "Assets/Scenes/Bootstrap.unity";

        [Fact]
        public void Bootstrap_LoadsTheMainSceneMakesItActiveAndUnloadsItself()
        {
            // Each factory runs when the host loads its path. The bootstrap scene holds only the
            // Bootstrap component, and the main scene holds only a named root that GameObject.Find
            // can look for.
            Host.RegisterScene(BootstrapScenePath, () => new GameObject("Bootstrap").AddComponent<Bootstrap>());
            Host.RegisterScene(Bootstrap.MainScenePath, () => new GameObject("Main Scene Root"));
            Host.Start(BootstrapScenePath);
            // No frame has run yet, so MenuFirst still reads false.
            Assert.False(Bootstrap.MenuFirst);

            // After three frames Bootstrap must have loaded the main scene, made it active and
            // unloaded its own scene. That leaves one scene, the main root present and the
            // Bootstrap object gone.
            Host.Frames(3);

            Assert.True(Bootstrap.MenuFirst);
            Assert.Equal(Bootstrap.MainScenePath, SceneManager.GetActiveScene().path);
            Assert.Equal(1, SceneManager.sceneCount);
            Assert.NotNull(GameObject.Find("Main Scene Root"));
            Assert.Null(GameObject.Find("Bootstrap"));
        }

        [Fact]
        public void Player_WalksOnThePlanetUnderItsGravityAndJumps()
        {
            var log = new System.Collections.Generic.List<string>();
            // Warnings, errors, asserts and exceptions are collected with their stack traces, and
            // plain logs are ignored. The last assert prints the collected text if anything
            // arrived.
            Application.logMessageReceived += (c, st, t) => { if (t != LogType.Log) log.Add(t + ": " + c + " " + st); };
            var world = GameWorld.Run();
            var player = world.Player.Controller;
            var planet = world.Planets.TutorialPlanet;
            // This is the distance between the two bodies' positions. It holds steady while the
            // player walks on the sphere and grows while the player is in the air.
            float Height() => (player.Body.position - planet.Body.position).magnitude;
            // Where the player stands on the turning planet, as a direction in the planet's own frame.
            Vector3 Footing() => planet.transform.InverseTransformPoint(player.Body.position).normalized;
            // 60 frames of 0.02 s, 1.2 s in all, let the player settle onto the ground before the
            // rest height and the starting footing are taken.
            Host.Frames(60, 0.02f);
            Assert.True(player.Grounding.IsGrounded);
            float restHeight = Height();
            Vector3 start = Footing();

            // Forward input is held for 50 frames, one second.
            InputStandIn.Perform("Gameplay/Move", new Vector2(0f, 1f));
            Host.Frames(50, 0.02f);
            InputStandIn.Release("Gameplay/Move");
            // This is the arc length walked: the angle between two unit footings, times the
            // radius. The footings are in the planet's frame, so the planet's own turning does not
            // count. Clamp keeps Acos in range when rounding pushes the dot just past ±1. A dot of
            // 0.999 gives about 0.0447 rad.
            float walked = Mathf.Acos(Mathf.Clamp(Vector3.Dot(start, Footing()), -1f, 1f)) * GameWorld.PlanetRadius;
            Assert.True(walked > 2f, "walked " + walked);
            // A precision of 1 compares the heights rounded to one decimal place.
            Assert.Equal(restHeight, Height(), 1);

            // Jump is held for 0.2 s, and the player must then be off the ground and more than 0.5
            // above rest height. After the release, 150 frames (3 s) allow the landing.
            InputStandIn.Perform("Gameplay/Jump");
            Host.Frames(10, 0.02f);
            Assert.False(player.Grounding.IsGrounded);
            Assert.True(Height() > restHeight + 0.5f);
            InputStandIn.Release("Gameplay/Jump");
            Host.Frames(150, 0.02f);
            Assert.True(player.Grounding.IsGrounded);
            Assert.True(log.Count == 0, string.Join("\n", log));
        }

        [Fact]
        public void Weapons_FireAProjectileThatKillsTheSpawnerAndGrantsExperience()
        {
            // Load passes the configure action to MainScene.Register before Host.Start, so the
            // tutorial spawner is placed 5 units out from the start.
            var world = GameWorld.Run(w => w.WorldSettings.TutorialSpawnerDistance = 5f);
            Host.Frames(30, 0.02f);
            // Single throws unless exactly one spawner exists.
            var spawner = world.Enemies.Spawners.Values.Single();
            // Turn the view down onto the spawner, ahead on the curve of the planet; the pistol needs five hits.
            var camera = world.Player.Camera.Cmain.transform;
            // This is the angle in degrees between the camera's forward and the direction to a
            // point one unit along the spawner's local up.
            float pitch = Mathf.Acos(Vector3.Dot(camera.forward, (spawner.transform.TransformPoint(Vector3.up) - camera.position).normalized)) * Mathf.Rad2Deg;
            InputStandIn.Perform("Gameplay/Look", new Vector2(0f, -pitch * 10f));
            Host.Frame(0.02f);
            InputStandIn.Release("Gameplay/Look");
            // Five frames pass after the look input is released, before firing starts.
            Host.Frames(5, 0.02f);

            InputStandIn.Perform("Gameplay/Fire");
            // Fire is held for 80 frames (1.6 s).
            Host.Frames(80, 0.02f);
            InputStandIn.Release("Gameplay/Fire");

            Assert.False(spawner.IsAlive);
            var progression = world.Resolve<PlayerProgression>();
            // Level 2 after the kill shows that destroying the spawner granted experience.
            Assert.Equal(2, progression.Level);
        }

        [Fact]
        public void Progression_LevelsUpUnlockingWeaponsThatInputCanSelect()
        {
            var world = GameWorld.Run();
            var progression = world.Resolve<PlayerProgression>();
            var weapons = world.Player.Weapons;
            // Weapon3 is pressed before any level-up, and the active slot stays 1.
            InputStandIn.Perform("Gameplay/Weapon3");
            Host.Frame();
            InputStandIn.Release("Gameplay/Weapon3");
            Assert.Equal(1, weapons.ActiveWeapon.Slot);

            // Experience is granted directly, with no kill. After one grant slot 2 is active on
            // its own, and after three grants level 3 has made slot 3 active.
            progression.GainSpawnerExperience();
            Assert.Equal(2, weapons.ActiveWeapon.Slot);
            progression.GainSpawnerExperience();
            progression.GainSpawnerExperience();
            Assert.Equal(3, progression.Level);
            Assert.Equal(3, weapons.ActiveWeapon.Slot);

            InputStandIn.Perform("Gameplay/Weapon1");
            // Two frames let the Weapon1 action switch back to slot 1.
            Host.Frames(2);
            Assert.Equal(1, weapons.ActiveWeapon.Slot);
        }

        [Fact]
        public void Skull_TouchingThePlayerKillsIt()
        {
            var world = GameWorld.Run();
            Host.Frames(30, 0.02f);
            var player = world.Player.Controller;
            bool died = false;
            player.Died += () => died = true;
            // The skull is placed 4 units above the centre of mass along the player's up and aimed
            // down at it. It then has 60 frames (1.2 s) to reach the player and raise Died.
            var body = player.Body.worldCenterOfMass;
            world.Enemies.SpawnSkull(body + player.Up * 4f, -player.Up);
            Host.Frames(60, 0.02f);
            Assert.True(died);
            Assert.False(player.IsAlive);
        }

        [Fact]
        public void TimeManager_SlowsAndStopsTimeScaleForSlowMotionAndHitStop()
        {
            var world = GameWorld.Run();
            var clock = world.Resolve<TimeManager>();
            // BeginSlowmo returns a handle, and the later EndSlowmo call takes it to end this slow
            // motion.
            uint slow = clock.BeginSlowmo(0.5f);
            Host.Frame();
            Assert.Equal(0.5f, Time.timeScale, 3);
            // The physics step scales with the time scale: 0.5 of the default 0.02 s step is 0.01.
            Assert.Equal(0.01f, Time.fixedDeltaTime, 4);
            Assert.Equal(GlobalTimeState.Slowed, clock.CurrentTimeState);

            // At timeScale 0 scaled time stands still, so the 0.1 s hit-stop must count the 0.05 s
            // frame steps unscaled. One step in time is stopped, and two more (0.15 s in all)
            // bring back the 0.5 slow motion beneath it.
            clock.Hitstop(0.1f);
            Host.Frame(0.05f);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(GlobalTimeState.Stopped, clock.CurrentTimeState);
            Host.Frames(2, 0.05f);
            Assert.Equal(0.5f, Time.timeScale, 3);

            // Ending the handle's slow motion returns the scale to 1 and the state to Regular on
            // the next frame.
            clock.EndSlowmo(slow);
            Host.Frame();
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(GlobalTimeState.Regular, clock.CurrentTimeState);

            // A curve slot on its default unscaled clock runs through a hit-stop: its 0.2 s are
            // over when the 0.3 s hit-stop ends.
            clock.PlaySlowmo(AnimationCurve.Linear(0f, 0.5f, 1f, 0.5f), 0.2f);
            clock.Hitstop(0.3f);
            // Seven 0.05 s frames make 0.35 s, past the hit-stop. The scale of 1 shows that the
            // curve did not resume once the hit-stop ended.
            Host.Frames(7, 0.05f);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void Audio_PoolsEventInstancesAndStopsThem()
        {
            var world = GameWorld.Run();
            var audio = world.Resolve<AudioManager>();
            // A fresh random GUID gives an event that no scene sound uses, so every instance made
            // for it belongs to this test.
            var sound = new EventReference { Guid = new FMOD.GUID(System.Guid.NewGuid()) };
            // The scene's own sounds are counted apart: only this event's instances are made here.
            int Instances() => RuntimeManager.StandInLiveInstances.Count;
            int others = Instances();

            var handles = Enumerable.Range(0, 5).Select(_ => audio.Play(sound)).ToList();
            Assert.All(handles, h => Assert.True(h.IsValid));
            // Four prewarmed instances, and one more when all four are busy.
            Assert.Equal(others + 5, Instances());
            // Skip(others) keeps the entries after the scene's own, which are the five instances
            // made for this event.
            var made = RuntimeManager.StandInLiveInstances.Skip(others).ToList();

            handles[0].Stop();
            // Two frames after Stop the handle is invalid, and its instance is free to be played
            // again.
            Host.Frames(2);
            Assert.False(handles[0].IsValid);
            // The stopped instance is played again: no new one is made.
            others = Instances();
            Assert.True(audio.Play(sound).IsValid);
            Assert.Equal(others, Instances());

            // Turning gameplay audio off invalidates every handle and leaves each instance made
            // for this event in STOPPED.
            audio.SetGameplayEnabled(false);
            Assert.All(handles, h => Assert.False(h.IsValid));
            Assert.All(made, i => { i.getPlaybackState(out var state); Assert.Equal(PLAYBACK_STATE.STOPPED, state); });
        }

        /// <summary>
        /// GetComponentsInChildren skips inactive objects by default, so shots that have been
        /// switched off are not counted.
        /// </summary>
        static ProjectileActor[] Flying(Mirarix.Host.MainScene.World world) => world.Projectiles.GetComponentsInChildren<ProjectileActor>();


        [Fact]
        public void Projectiles_SplitShotFansTwoMoreShotsAcrossTheView()
        {
            var world = GameWorld.Run();
            var modifiers = new ProjectileModifiers { Perks = ProjectilePerks.Splitshot, SplitAngle = 15f };
            // One Fire call with Splitshot must leave three live shots, including the one it
            // returned.
            var first = world.Projectiles.Fire(world.Bullet, new Vector3(0f, 80f, 0f), Vector3.forward, Vector3.zero, 1f, modifiers, Vector3.up);
            var shots = Flying(world);
            Assert.Equal(3, shots.Length);
            Assert.Contains(first, shots);
            // Yaw is the heading about world y in degrees, 0 for +z, with atan2(x, z) rounded to
            // whole degrees. A 15 degree split should give −15, 0 and 15.
            var yaws = shots.Select(p => Mathf.Round(Mathf.Atan2(p.Velocity.x, p.Velocity.z) * Mathf.Rad2Deg)).OrderBy(a => a);
            Assert.Equal(new[] { -15f, 0f, 15f }, yaws);
        }

        [Fact]
        public void Projectiles_PierceThroughEnemiesOnlyWithThePerk()
        {
            var world = GameWorld.Run();
            Vector3 origin = new(0f, 80f, 0f);
            Skull Ahead(float distance) => world.Enemies.SpawnSkull(origin + Vector3.forward * distance, Vector3.forward);

            // Both skulls lie on the shot's line, 4 and 8 units ahead. A plain bullet must stop at
            // the near one, with the far one alive and no shot left after 0.1 s. With Piercing
            // both die.
            Skull near = Ahead(4f), far = Ahead(8f);
            world.Projectiles.Fire(world.Bullet, origin, Vector3.forward, Vector3.zero, 5f, default, Vector3.up);
            Host.Frames(5, 0.02f);
            Assert.False(near.IsAlive);
            Assert.True(far.IsAlive);
            Assert.Empty(Flying(world));

            near = Ahead(4f);
            far = Ahead(8f);
            world.Projectiles.Fire(world.Bullet, origin, Vector3.forward, Vector3.zero, 5f, new ProjectileModifiers { Perks = ProjectilePerks.Piercing }, Vector3.up);
            Host.Frames(5, 0.02f);
            Assert.False(near.IsAlive);
            Assert.False(far.IsAlive);
        }

        [Fact]
        public void Projectiles_StopOnThePlanetOrBounceOffItWithThePerk()
        {
            var world = GameWorld.Run();
            var planet = world.Planets.TutorialPlanet.Body.position;
            // The point is 3 units above the surface, straight up from the planet's centre. The
            // shot is fired down at the planet.
            Vector3 above = planet + Vector3.up * (GameWorld.PlanetRadius + 3f);
            world.Projectiles.Fire(world.Bullet, above, Vector3.down, Vector3.zero, 1f, default, Vector3.forward);
            Host.Frames(3, 0.02f);
            // Without a perk the bullet is gone within three 0.02 s frames of reaching the
            // surface.
            Assert.Empty(Flying(world));

            var bouncing = world.Projectiles.Fire(world.Bullet, above, Vector3.down, Vector3.zero, 1f, new ProjectileModifiers { Perks = ProjectilePerks.Bouncing }, Vector3.forward);
            Host.Frames(3, 0.02f);
            Assert.True(bouncing.gameObject.activeSelf);
            // A bouncing shot is still active and now moves up, away from the surface it struck.
            Assert.True(bouncing.Velocity.y > 0f);
        }

        [Fact]
        public void Projectiles_HomeOntoTheClosestSkullInRange()
        {
            var world = GameWorld.Run();
            Vector3 origin = new(0f, 80f, 0f);
            // The skull sits 6 units to the side of the straight line of fire and 10 ahead, about
            // 11.7 away, which is inside the 30 homing range. The shot must still reach it within
            // 0.2 s.
            var skull = world.Enemies.SpawnSkull(origin + new Vector3(6f, 0f, 10f), Vector3.forward);
            var homing = new ProjectileModifiers { Perks = ProjectilePerks.Homing, HomingRange = 30f, HomingTurnSpeed = 0f };
            world.Projectiles.Fire(world.Bullet, origin, Vector3.forward, Vector3.zero, 5f, homing, Vector3.up);
            Host.Frames(10, 0.02f);
            Assert.False(skull.IsAlive);
        }

        [Fact]
        public void CameraFovEngine_KicksTheViewAlongItsCurveAndClearsOnReset()
        {
            var world = GameWorld.Run();
            var fov = world.Resolve<CameraFovEngine>();
            // The kick is 10 degrees, lasts 1 s, and follows a curve that falls linearly from 1 to
            // 0.
            var kick = new FovBobSettings { Amount = 10f, Duration = 1f, Curve = AnimationCurve.Linear(0f, 1f, 1f, 0f) };
            fov.Play(kick);
            Host.Frames(25, 0.02f);
            // After 25 frames of 0.02 s, 0.5 s, the curve reads 0.5, so the offset is 10 × 0.5 =
            // 5.
            Assert.Equal(5f, fov.Offset, 1);
            Assert.Equal(Mathf.Clamp(world.PlayerSettings.DefaultFov + fov.Offset, 1f, 179f), world.Player.Camera.Cmain.fieldOfView, 3);

            // With the pause override on, a new kick and five frames leave the offset at 5. The
            // engine holds still while paused.
            world.Resolve<TimeManager>().SetPauseOverride(true);
            fov.Play(kick);
            Host.Frames(5, 0.02f);
            Assert.Equal(5f, fov.Offset, 1);

            // ResetRun clears the offset at once, with no frame needed.
            fov.ResetRun();
            Assert.Equal(0f, fov.Offset);
        }

        [Fact]
        public void ShakeManager_BobEasesToItsPeakHoldsAndEasesBack()
        {
            var world = GameWorld.Run();
            var shake = world.Resolve<ShakeManager>();
            var target = new GameObject("Bob Target").transform;
            // The target's rest pose is the origin with no rotation, so its local y reads the
            // bob's offset directly.
            shake.RegisterTarget(target, Vector3.zero, Quaternion.identity);
            var bob = new BobSettings { Translation = new Vector3(0f, -1f, 0f), Rotation = Vector3.zero, ToPeak = 0.2f, ToFade = 0.2f, ToPeakEase = Ease.Linear, ToFadeEase = Ease.Linear };
            shake.AddBob(target, bob, Vector3.one, 1f);
            // The bob goes 1 unit down, with 0.2 s linear to the peak and 0.2 s linear back. At
            // 0.1 s it is half way, −0.5. At 0.6 s it holds at −1. At 0.9 s it is half way back.
            // At 1.1 s it rests at 0.
            Host.Frames(5, 0.02f);
            Assert.Equal(-0.5f, target.localPosition.y, 2);
            Host.Frames(25, 0.02f);
            Assert.Equal(-1f, target.localPosition.y, 2);
            Host.Frames(15, 0.02f);
            Assert.Equal(-0.5f, target.localPosition.y, 2);
            Host.Frames(10, 0.02f);
            Assert.Equal(0f, target.localPosition.y, 3);
        }
    }
}
