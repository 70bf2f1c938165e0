/*
 * Drives the player's weapons each frame and reacts to weapon unlocks. Construct must inject the
 * services before Initialize, which registers shake targets, subscribes to unlocks and performs
 * the first ResetRun. Tick handles slot selection, counts down cooldown, reload and the acquire
 * bob, and then reload and fire input. Fire aims from the camera centre, spawns projectiles from a
 * point near the camera in the direction of the muzzle, and applies a cone spread. Weapon
 * components hold per-weapon data, and this class edits their internal ammo, cooldown and reload
 * state.
 */
using FMOD.Studio;
using FMODUnity;
using System;
using UnityEngine;
using VContainer;
using VContainer.Unity;

namespace Mirarix
{
    public sealed class PlayerWeapons : MonoBehaviour, IInitializable, ITickable, IRunReset
    {
        [Range(1f, 179f)]
        public float WeaponFov = 70f;
        public Weapon[] Weapons;
        public LayerMask AimMask = ~(1 << 2 | 1 << 5 | 1 << 8 | 1 << 10 | 1 << 11 | 1 << 12);
        public Transform WeaponBobTarget;
        PlayerController player;
        CamController cameraController;
        PlayerInputBlackboard input;
        ProjectilePool projectiles;
        ShakeManager shake;
        CameraFovEngine fov;
        TimeManager clock;
        PlayerProgression progression;
        bool initialized, gameplay;
        /// <summary>
        /// A bob handle of 0 means no bob is running; StopAcquireBob and CancelReload reset the
        /// handles to 0.
        /// </summary>
        uint reloadBobHandle,acquireBobHandle;float acquireBobRemaining;
        public Weapon ActiveWeapon { get; private set; }
        public bool IsReloading=>ActiveWeapon&&ActiveWeapon.IsReloading;
        public event Action MagazineChanged;
        [Inject] public void Construct(PlayerController player,CamController cameraController,PlayerInputBlackboard input,ProjectilePool projectiles,ShakeManager shake,CameraFovEngine fov,TimeManager clock,PlayerProgression progression)=>(this.player,this.cameraController,this.input,this.projectiles,this.shake,this.fov,this.clock,this.progression)=(player,cameraController,input,projectiles,shake,fov,clock,progression);
        public void Initialize() {
            initialized=true;
            progression.WeaponUnlocked+=OnWeaponUnlocked;
            if(WeaponBobTarget)shake.RegisterTarget(WeaponBobTarget,WeaponBobTarget.localPosition,WeaponBobTarget.localRotation);
            Transform cam=cameraController.Cmain.transform;shake.RegisterTarget(cam,cam.localPosition,cam.localRotation);ResetRun();
        }
        /// <summary>
        /// Turning gameplay off cancels the reload and acquire bob only when the player is dead;
        /// otherwise Tick simply pauses them.
        /// </summary>
        public void SetGameplayEnabled(bool value) { gameplay=value; if(!value&&!player.IsAlive){CancelReload();StopAcquireBob();} }
        public void ResetRun() {
            // CancelReload runs before ActiveWeapon is replaced, so it clears the weapon that was
            // active. Each weapon's magazine is refilled to at least 1, and the slot-1 weapon
            // becomes the only active one.
            CancelReload();StopAcquireBob();progression.ResetRun();if(Weapons==null)return;ActiveWeapon=null;
            foreach(Weapon weapon in Weapons){
                if(!weapon)continue;weapon.Owner=this;weapon.Ammo=Mathf.Max(1,weapon.MagazineSize);weapon.Cooldown=0;weapon.IsReloading=false;weapon.ReloadRemaining=0;weapon.UpdateLight();
                if(weapon.Slot==1)ActiveWeapon=weapon;
                weapon.gameObject.SetActive(weapon==ActiveWeapon);
            }
            MagazineChanged?.Invoke();
            // This cleanup uses the shake targets that Initialize registers, so it is skipped
            // until Initialize has run.
            if(initialized){shake.StopAll(WeaponBobTarget);shake.StopAll(cameraController.Cmain.transform);fov.ResetRun();
                WeaponTestBob bob=GetComponent<WeaponTestBob>();if(bob)bob.ResetPose();}
        }
        public void Tick() {
            if(!gameplay||!player.IsAlive||clock.IsPausedOrDebugFrozen||!ActiveWeapon)return;
            int selection=input.ConsumeWeaponSelection();if(selection!=0)Select(selection);
            Weapon weapon=ActiveWeapon;float dt=Time.deltaTime;
            // The acquire bob from an unlock is stopped here once its time runs out.
            if(acquireBobHandle!=0){acquireBobRemaining-=dt;if(acquireBobRemaining<=0)StopAcquireBob();}
            weapon.Cooldown=Mathf.Max(0,weapon.Cooldown-dt);
            // When the reload finishes, the magazine is refilled and then CancelReload clears the
            // flag, the bob and the skull immunity, and raises MagazineChanged. Because this runs
            // before the fire check, the weapon can fire again in the same frame.
            if(weapon.IsReloading){weapon.ReloadRemaining-=dt;if(weapon.ReloadRemaining<=0){weapon.Owner=this;weapon.Ammo=Mathf.Max(1,weapon.MagazineSize);CancelReload();}}
            if(input.ConsumeReload()&&!weapon.IsReloading)BeginReload();
            // The fire press is consumed even though firing reads FireHeld, which repeats each
            // time the cooldown expires.
            input.ConsumeFire();if(input.FireHeld&&!weapon.IsReloading&&weapon.Cooldown<=0)Fire();
        }
        public void Select(int slot) {
            if(Weapons==null||!progression.IsUnlocked(slot))return;
            foreach(Weapon weapon in Weapons){
                if(!weapon||weapon.Slot!=slot||weapon==ActiveWeapon)continue;
                // The old weapon's reload and acquire bob are stopped before it is hidden. If no
                // weapon matches the unlocked slot, or the slot is already active, nothing
                // changes.
                StopAcquireBob();CancelReload();if(ActiveWeapon)ActiveWeapon.gameObject.SetActive(false);ActiveWeapon=weapon;weapon.gameObject.SetActive(true);weapon.UpdateLight();shake.StopAll(WeaponBobTarget);MagazineChanged?.Invoke();return;
            }
        }
        void OnWeaponUnlocked(WeaponSlot slot)
        {
            Select((int)slot);
            // The acquire bob plays only if Select actually switched to the unlocked slot. It
            // reuses the reload bob for ReloadDuration, and Tick stops it when the time runs out.
            if(initialized&&ActiveWeapon&&ActiveWeapon.Slot==(int)slot)
            {
                acquireBobRemaining=Mathf.Max(0.01f,ActiveWeapon.ReloadDuration);
                acquireBobHandle=shake.AddBob(WeaponBobTarget,ActiveWeapon.ReloadBob,Vector3.one,acquireBobRemaining,FeedbackClock.Scaled);
            }
        }
        /// <summary>
        /// The shake null check lets this run before Construct has injected the services.
        /// </summary>
        void StopAcquireBob(){if(acquireBobHandle!=0&&shake!=null)shake.StopBob(WeaponBobTarget,acquireBobHandle);acquireBobHandle=0;acquireBobRemaining=0;}
        /// <summary>
        /// Weapon.OnDisable calls this, so hiding the active weapon ends its reload.
        /// </summary>
        internal void WeaponDisabled(Weapon weapon){if(weapon==ActiveWeapon){CancelReload();StopAcquireBob();}}
        public void BeginReload() {
            if(!gameplay||!ActiveWeapon||!ActiveWeapon.isActiveAndEnabled||ActiveWeapon.IsReloading||!player.IsAlive||clock.IsPausedOrDebugFrozen)return;
            // The player keeps skull immunity while reloading; CancelReload removes it. The bob
            // lasts as long as the reload.
            StopAcquireBob();ActiveWeapon.IsReloading=true;ActiveWeapon.ReloadRemaining=Mathf.Max(.01f,ActiveWeapon.ReloadDuration);player.SetSkullImmunity(true);ActiveWeapon.UpdateLight();
            reloadBobHandle=shake.AddBob(WeaponBobTarget,ActiveWeapon.ReloadBob,Vector3.one,ActiveWeapon.ReloadRemaining,FeedbackClock.Scaled);Play2D(ActiveWeapon.ReloadSound);
        }
        public void CancelReload() {
            if(reloadBobHandle!=0){shake.StopBob(WeaponBobTarget,reloadBobHandle);reloadBobHandle=0;}
            if(ActiveWeapon){ActiveWeapon.IsReloading=false;ActiveWeapon.ReloadRemaining=0;ActiveWeapon.UpdateLight();}
            // CancelReload is safe to call repeatedly, and each call raises MagazineChanged.
            if(player)player.SetSkullImmunity(false);MagazineChanged?.Invoke();
        }
        public ProjectileActor Fire() {
            Weapon weapon=ActiveWeapon;
            if(!gameplay||!player.IsAlive||clock.IsPausedOrDebugFrozen||!weapon||!weapon.isActiveAndEnabled||weapon.IsReloading||weapon.Cooldown>0)return null;
            // An empty magazine doesn't start a reload. The dry-fire cooldown makes the click
            // repeat at the normal shot rate while the trigger is held.
            if(weapon.Ammo<=0){weapon.Cooldown=Mathf.Max(.001f,weapon.ShotCooldown);Play2D(weapon.DryFireSound);return null;}
            if(!weapon.Projectile)return null;
            Camera camera=cameraController.Cmain;Ray aimRay=new Ray(camera.transform.position,camera.transform.forward);
            bool hitTarget=Physics.Raycast(aimRay,out RaycastHit hit,float.PositiveInfinity,AimMask,QueryTriggerInteraction.Ignore);
            Vector3 origin=GetGameplayMuzzlePoint(weapon.Muzzle);
            // Aiming from the muzzle at the camera ray's hit point makes shots meet at the
            // crosshair target. With no hit, shots go along the camera's forward direction.
            Vector3 direction=hitTarget?(hit.point-origin).normalized:aimRay.direction;if(direction.sqrMagnitude<1e-6f)return null;
            // minimumCosine bounds the spread cone; for example, a 10° spread gives a value of
            // about 0.985.
            Quaternion basis=Quaternion.LookRotation(direction);float minimumCosine=Mathf.Cos(Mathf.Clamp(weapon.SpreadAngle,0,90)*Mathf.Deg2Rad);
            ProjectileModifiers modifiers=progression.ForWeapon(weapon.Slot);
            // The checked multiply throws OverflowException instead of wrapping. For example, 3
            // projectiles with an emission multiplier of 2 gives 6 spawns.
            int emitted=checked(Mathf.Max(1,weapon.ProjectilesPerShot)*Mathf.Max(1,modifiers.EmissionMultiplier));
            ProjectileActor first=null;
            for(int i=0;i<emitted;++i){
                Vector3 shotDirection=direction;
                if(weapon.SpreadAngle>0){
                    // Drawing z uniformly between minimumCosine and 1, plus a uniform azimuth,
                    // spreads directions evenly over the spherical cap. LookRotation then turns
                    // local +Z onto the aim direction.
                    float z=UnityEngine.Random.Range(minimumCosine,1f),planar=Mathf.Sqrt(Mathf.Max(0,1-z*z)),azimuth=UnityEngine.Random.value*Mathf.PI*2;
                    shotDirection=basis*new Vector3(planar*Mathf.Cos(azimuth),planar*Mathf.Sin(azimuth),z);
                }
                ProjectileActor actor=projectiles.Fire(weapon.Projectile,origin,shotDirection,player.Velocity,weapon.Damage,modifiers,camera.transform.up);
                if(!first)first=actor;
            }
            // Ammo, cooldown and feedback apply only if the pool returned a projectile. One shot
            // uses one round, however many projectiles it spawns.
            if(!first)return null;
            weapon.Ammo--;weapon.Cooldown=Mathf.Max(.001f,weapon.ShotCooldown);weapon.UpdateLight();MagazineChanged?.Invoke();
            // The integer Random.Range excludes its maximum, so the +1 makes ShotParticles.y
            // inclusive; the default (1,3) emits 1 to 3 particles.
            if(weapon.MuzzleParticles)weapon.MuzzleParticles.Emit(UnityEngine.Random.Range(Mathf.Max(0,weapon.ShotParticles.x),Mathf.Max(weapon.ShotParticles.x,weapon.ShotParticles.y)+1));
            shake.AddShake(camera.transform,weapon.Shakebob,false);shake.AddPunch(WeaponBobTarget,weapon.Weaponbob);fov.Play(weapon.Fovbob);
            Play2D(weapon.ShotSound);
            return first;
        }
        public Vector3 GetGameplayMuzzlePoint(Transform muzzle){
            Camera cam=cameraController.Cmain;
            // Without a muzzle, shots start 0.1 units in front of the camera.
            if(!muzzle)return cam.transform.position+cam.transform.forward*.1f;
            Matrix4x4 pose=Matrix4x4.identity;Transform current=muzzle;
            // Combining local transforms up to the camera gives the muzzle's pose in camera-local
            // space. If the camera isn't an ancestor, the muzzle's world position is converted
            // instead.
            while(current&&current!=cam.transform){pose=Matrix4x4.TRS(current.localPosition,current.localRotation,current.localScale)*pose;current=current.parent;}
            Vector3 camSpace = current==cam.transform ? pose.MultiplyPoint3x4(Vector3.zero) : cam.transform.InverseTransformPoint(muzzle.position);
            // Unity's camera space is -Z forward. Flip authored depth, project at the game FOV,
            // then undo any already-active camera punch/bob distortion.
            Vector3 gameSpace=new Vector3(camSpace.x,camSpace.y,-camSpace.z);
            Matrix4x4 gameProjection=Matrix4x4.Perspective(WeaponFov,cam.aspect,cam.nearClipPlane,cam.farClipPlane);
            // Scaling x and y by the ratio of projection scales moves the point to where it would
            // appear at WeaponFov. For example, WeaponFov 70 against a camera at 90 gives
            // cot(35°)/cot(45°), about 1.43.
            gameSpace.x*=gameProjection.m00/cam.projectionMatrix.m00;
            gameSpace.y*=gameProjection.m11/cam.projectionMatrix.m11;
            Vector3 worldDirection=cam.cameraToWorldMatrix.MultiplyVector(gameSpace).normalized;
            // Projectiles start 0.1 units from the camera along the line to the displayed muzzle,
            // not at the muzzle itself.
            return cam.transform.position+(worldDirection.sqrMagnitude>1e-6f?worldDirection:cam.transform.forward)*.1f;
        }
        /// <summary>
        /// Releasing right after start lets FMOD free the instance once it finishes playing.
        /// </summary>
        static void Play2D(EventReference sound) { if(sound.IsNull)return;EventInstance instance=RuntimeManager.CreateInstance(sound);instance.start();instance.release(); }
        void OnDisable(){if(initialized){CancelReload();StopAcquireBob();}}
        void OnDestroy() {
            // Each of these steps undoes one made in Initialize: the unlock subscription and both
            // shake target registrations.
            if(!initialized)return;progression.WeaponUnlocked-=OnWeaponUnlocked;CancelReload();StopAcquireBob();shake.UnregisterTarget(WeaponBobTarget);shake.UnregisterTarget(cameraController.Cmain.transform);
        }
    }
    public sealed class Weapon : MonoBehaviour {
        [Min(1)] public int Slot=1;
        [Min(0)] public float Damage=1;[Min(.001f)] public float ShotCooldown=.2f;[Min(1)] public int ProjectilesPerShot=1;
        [Range(0,90)] [Tooltip("Maximum angle in degrees from the aimed direction; 0 fires straight.")] public float SpreadAngle;
        [Min(1)] public int MagazineSize=6;[Min(.01f)] public float ReloadDuration=1.25f;
        public ProjectileActor Projectile;public Transform Muzzle;public Light WeaponLight;public ParticleSystem MuzzleParticles;
        [Min(0)] public float FullLightIntensity=2;public AnimationCurve AmmoLight=AnimationCurve.Linear(0,0,1,1);
        public Vector2Int ShotParticles=new Vector2Int(1,3);public ShakeBobSettings Shakebob=new ShakeBobSettings();public FovBobSettings Fovbob=new FovBobSettings();
        public PunchBobSettings Weaponbob=new PunchBobSettings();public BobSettings ReloadBob=new BobSettings();
        public EventReference ShotSound,DryFireSound,ReloadSound;
        public int Ammo{get;internal set;}
        public bool IsReloading{get;internal set;}
        /// <summary>
        /// PlayerWeapons counts these down in Tick; Cooldown stays at 0 or above.
        /// </summary>
        internal float Cooldown,ReloadRemaining;
        internal PlayerWeapons Owner;
        void OnDisable(){if(Owner)Owner.WeaponDisabled(this);}
        /// <summary>
        /// The light is off while reloading; otherwise it follows the ammo fraction. For example, 3
        /// of 6 rounds with the default curve and an intensity of 2 gives 1.
        /// </summary>
        internal void UpdateLight(){ if(WeaponLight)WeaponLight.intensity=IsReloading?0:Mathf.Max(0,FullLightIntensity*AmmoLight.Evaluate(Mathf.Clamp01((float)Ammo/Mathf.Max(1,MagazineSize)))); }
    }
}
