/*
 * Gravity is the sum of the pulls from every registered source, and this summed acceleration is
 * shared by all callers. GravitySource components add or remove themselves from the GravityManager
 * as they are injected, enabled, disabled or destroyed. Each source pulls toward its own position,
 * with strength shaped by a distance curve. Sample turns the sum into a direction and a magnitude
 * and stores the result in Current. When the sum is too weak to give a direction, Sample keeps the
 * last good down direction and adds the fallback strength.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mirarix
{
    public readonly struct GravitySample { public readonly Vector3 Down; public readonly float Magnitude; public Vector3 Acceleration=>Down*Magnitude; public GravitySample(Vector3 down,float magnitude){Down=down;Magnitude=magnitude;} }
    public sealed class GravityManager : IRunReset
    {
        /// <summary>
        /// The Contains check in Register keeps each source in this list only once, even when both
        /// Construct and OnEnable register it.
        /// </summary>
        readonly List<IGravitySource> sources=new List<IGravitySource>();
        readonly PlayerSettings settings;
        /// <summary>
        /// This is the last usable down direction; Sample reuses it when the summed pull is too
        /// weak. ResetRun seeds it from settings, or uses Vector3.down if the configured vector is
        /// near zero.
        /// </summary>
        Vector3 previousDirection;
        public GravitySample Current { get; private set; }
        public GravityManager(PlayerSettings settings){this.settings=settings;ResetRun();}
        public void Register(IGravitySource source){if(!sources.Contains(source))sources.Add(source);}
        public void Unregister(IGravitySource source)=>sources.Remove(source);
        public void ResetRun() { previousDirection=settings.InitialGravityDirection.sqrMagnitude>0.000001f?settings.InitialGravityDirection.normalized:Vector3.down; }
        // One shared gravity decision for body motion, lander drag, linked bodies and projectiles.
        public Vector3 AccelerationAt(Vector3 position) { Vector3 acceleration=Vector3.zero; for(int i=0;i<sources.Count;++i)acceleration+=sources[i].AccelerationAt(position); return acceleration; }
        public GravitySample Sample(Vector3 position)
        {
            Vector3 acceleration=AccelerationAt(position); float magnitude=acceleration.magnitude;
            // Below the threshold, the direction stays at the previous one and the fallback is
            // added to the weak magnitude. For example, a pull of 0.2 with a 0.5 threshold and a
            // fallback of 9.81 gives a magnitude of 10.01 along the old down direction.
            if(magnitude<settings.GravityCancellationThreshold||magnitude<0.000001f)
                magnitude+=Mathf.Max(0,settings.FallbackGravity);
            else previousDirection=acceleration/magnitude;
            return Current=new GravitySample(previousDirection,magnitude);
        }
    }
    public sealed class GravitySource : MonoBehaviour, IGravitySource
    {
        public float Strength=34; public float MaximumRange=60;
        public AnimationCurve DistanceCurve=AnimationCurve.Linear(0,1,1,0);
        GravityManager manager;
        public Vector3 Position=>transform.position;
        /// <summary>
        /// Construct registers the source if the component is already enabled when injected.
        /// OnEnable covers later enables, and the null checks skip callbacks that arrive before
        /// injection.
        /// </summary>
        [VContainer.Inject] public void Construct(GravityManager value) { manager=value; if(isActiveAndEnabled)manager.Register(this); }
        void OnEnable(){manager?.Register(this);}void OnDisable(){manager?.Unregister(this);}void OnDestroy(){manager?.Unregister(this);}
        public Vector3 AccelerationAt(Vector3 position)
        {
            // delta points from the sampled position toward the source, so the result pulls toward
            // it. A zero distance returns no pull rather than dividing by zero.
            Vector3 delta=Position-position; float distance=delta.magnitude;
            if(distance<1e-6f)return Vector3.zero;
            // With the default curve, a distance of 30 inside a range of 60 gives t=0.5 and a
            // scale of 0.5, so a strength of 34 yields 17. At or beyond the range t clamps to 1,
            // which the default curve maps to 0.
            float range=Mathf.Max(.001f,MaximumRange),scale=DistanceCurve.Evaluate(Mathf.Clamp01(distance/range));
            return delta/distance*(Strength*scale);
        }
    }
}
