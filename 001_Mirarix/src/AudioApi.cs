/*
 * Exposes the public playback surface of the audio system. AudioHandle refers to one pooled
 * AudioEmitter by its generation stamp, so a handle goes inert once that emitter finishes or is
 * reused. CustomAudioEmitter is a scene component: after VContainer injects it, it registers with
 * AudioManager and starts or stops playback in response to Unity lifecycle, physics, mouse and UI
 * pointer events. DopplerSettings holds the serialized tuning for the custom Doppler and proximity
 * overrides. Each tick, DopplerState turns listener distance and approach speed into a
 * playback-rate multiplier and eases between rate regions when the active region changes.
 */
using FMODUnity;
using UnityEngine;

namespace Mirarix
{
    /// <summary>
    /// A default AudioHandle, which AudioManager.Play returns when it declines to play, has a null
    /// emitter, so every method on it does nothing.
    /// </summary>
    public readonly struct AudioHandle
    {
        internal readonly AudioEmitter Emitter; private readonly int generation;
        internal AudioHandle(AudioEmitter emitter,int generation){Emitter=emitter;this.generation=generation;}
        /// <summary>
        /// True only while the emitter is active and still carries this handle's generation. Play
        /// increments the generation on reuse, so a handle stamped 3 stops working once the same
        /// emitter is restarted as generation 4.
        /// </summary>
        public bool IsValid=>Emitter!=null&&Emitter.Valid(generation);
        public void Stop(bool immediate=false){if(IsValid)Emitter.Stop(immediate);}
        public void Pause(){if(IsValid)Emitter.SetPaused(true);}
        public void Resume(){if(IsValid)Emitter.SetPaused(false);}
        public void SetVolume(float value){if(IsValid)Emitter.SetVolume(value);}
        /// <summary>
        /// Goes to Emitter.SetPitch, which floors the value at 0.001 and writes it back to the
        /// owning component's PlaybackSpeed.
        /// </summary>
        public void SetPlaybackSpeed(float value){if(IsValid)Emitter.SetPitch(value);}
        public void SetParameter(string name,float value){if(IsValid)Emitter.SetParameter(name,value);}
    }
    public sealed class CustomAudioEmitter:MonoBehaviour,UnityEngine.EventSystems.IPointerEnterHandler,UnityEngine.EventSystems.IPointerExitHandler,UnityEngine.EventSystems.IPointerDownHandler,UnityEngine.EventSystems.IPointerUpHandler
    {
        /// <summary>
        /// Doppler is passed to the manager only while UseCustomDoppler is set. AudioEmitter.Tick
        /// re-reads Volume, PlaybackSpeed, Pause, SourceMotionDoppler and UseCustomDoppler every
        /// frame while this component owns the playback, so inspector edits apply live.
        /// </summary>
        public EventReference Event; public DopplerSettings Doppler=new();
        [Range(0,1)]public float Volume=1; [Min(.001f)]public float PlaybackSpeed=1;
        public AudioPauseMode Pause=AudioPauseMode.Continue;
        [Tooltip("Include emitter movement in custom Doppler. Listener movement already contributes. Used when Use Custom Doppler is enabled.")]public bool SourceMotionDoppler;
        public bool UseCustomDoppler;
        public EmitterGameEvent PlayTrigger=EmitterGameEvent.ObjectStart,StopTrigger=EmitterGameEvent.ObjectDisable;
        /// <summary>
        /// The started flag keeps OnEnable from firing ObjectEnable before Start has run. The
        /// handle field holds only the most recent playback.
        /// </summary>
        private AudioManager manager;private AudioHandle handle;private bool started;
        public AudioHandle Handle=>handle;
        /// <summary>
        /// Called by VContainer. Registering lets the manager prewarm this component's event and
        /// later restart it through RestartSceneEmitters.
        /// </summary>
        [VContainer.Inject]
        public void Construct(AudioManager audio)
        {
        manager=audio;manager.Register(this);
        }
        public void Play()
        {
            if(manager==null)
            {
                Debug.LogError("MIRARIX audio emitter was not injected. Place it beneath the auto-inject umbrella, or instantiate its prefab through VContainer.",this);
                return;
            }
            // The previous playback is stopped with fade-out before being replaced, so repeated
            // triggers leave no earlier instance playing without a handle.
            handle.Stop();
            handle=manager.Play(Event,transform,Volume,PlaybackSpeed,Pause,UseCustomDoppler?Doppler:null,SourceMotionDoppler,this);
        }
        public void Stop()=>handle.Stop();
        internal void RestartAfterRunReset()
        {
            // Restarts only components that have run Start, are active and enabled, are not
            // already playing, and play on ObjectStart or ObjectEnable. Emitters driven by
            // collisions, triggers or pointers wait for their next event.
            if(!started || !isActiveAndEnabled || handle.IsValid ||
                (PlayTrigger != EmitterGameEvent.ObjectStart &&
                 PlayTrigger != EmitterGameEvent.ObjectEnable))return;
            Play();
        }
        public void SetParameter(string name,float value)=>handle.SetParameter(name,value);
        /// <summary>
        /// Play is checked before Stop, so if PlayTrigger and StopTrigger are the same event, each
        /// occurrence starts playback and then immediately fades it out.
        /// </summary>
        private void Trigger(EmitterGameEvent e){if(e==PlayTrigger)Play();if(e==StopTrigger)Stop();}
        private void Start()
        { started=true; Trigger(EmitterGameEvent.ObjectStart); if(PlayTrigger==EmitterGameEvent.ObjectEnable)Play(); }
        private void OnEnable()
        { if(started)Trigger(EmitterGameEvent.ObjectEnable); }
        private void OnDisable() => Trigger(EmitterGameEvent.ObjectDisable);
        private void OnDestroy()
        {
            // A destroy-triggered sound is played with PlayAt at the last position rather than
            // following this transform, which is going away. It uses default volume and pitch. The
            // null-conditional covers components that were never injected.
            Stop(); if(PlayTrigger==EmitterGameEvent.ObjectDestroy)manager?.PlayAt(Event,transform.position);
            manager?.Unregister(this);
        }
        /// <summary>
        /// Unity sends these physics and OnMouse messages only to objects with colliders. Each
        /// callback, like the pointer handlers below, just maps to an EmitterGameEvent through
        /// Trigger.
        /// </summary>
        private void OnTriggerEnter(Collider c)=>Trigger(EmitterGameEvent.TriggerEnter);
        private void OnTriggerExit(Collider c)=>Trigger(EmitterGameEvent.TriggerExit);
        private void OnCollisionEnter(Collision c)=>Trigger(EmitterGameEvent.CollisionEnter);
        private void OnCollisionExit(Collision c)=>Trigger(EmitterGameEvent.CollisionExit);
        private void OnMouseEnter()=>Trigger(EmitterGameEvent.ObjectMouseEnter);
        private void OnMouseExit()=>Trigger(EmitterGameEvent.ObjectMouseExit);
        private void OnMouseDown()=>Trigger(EmitterGameEvent.ObjectMouseDown);
        private void OnMouseUp()=>Trigger(EmitterGameEvent.ObjectMouseUp);
        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData e)=>Trigger(EmitterGameEvent.UIMouseEnter);
        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData e)=>Trigger(EmitterGameEvent.UIMouseExit);
        public void OnPointerDown(UnityEngine.EventSystems.PointerEventData e)=>Trigger(EmitterGameEvent.UIMouseDown);
        public void OnPointerUp(UnityEngine.EventSystems.PointerEventData e)=>Trigger(EmitterGameEvent.UIMouseUp);
    }
    [System.Serializable]
    public sealed class DopplerSettings
    {
        [Tooltip("Invert radial velocity: approaching raises playback speed instead of lowering it.")]
        public bool InvertDirection;
        [Header("Outer proximity override")]
        public bool EnableOuterProximity;
        [Header("Inner proximity override")]
        [UnityEngine.Serialization.FormerlySerializedAs("EnableProximity")]
        public bool EnableInnerProximity;
        [UnityEngine.Serialization.FormerlySerializedAs("EnableInnerProximityRange")]
        public bool EnableSecondRing;
        [Header("Custom Doppler")]
        [Min(.001f)]public float DefaultPitch=1;
        [Min(0)]public float DopplerStrength=1;
        [Tooltip("Positive minimum for all playback rates, including proximity; must not exceed DefaultPitch.")]
        [Min(.001f)]public float MinimumPlaybackRate=.1f;
        [Min(.001f)]public float OuterProximityRange=20;
        [Tooltip("Playback rate beyond OuterProximityRange, independent of Doppler and clamped to the minimum.")]
        [Min(.001f)]public float OuterProximityPlaybackRate=1;
        [UnityEngine.Serialization.FormerlySerializedAs("ProximityRange")]
        [Min(.001f)]public float InnerProximityDistance=5;
        [UnityEngine.Serialization.FormerlySerializedAs("ProximityPlaybackRate")]
        [Min(.001f)]public float InnerPlaybackRate=0.25f;
        [UnityEngine.Serialization.FormerlySerializedAs("InnerProximityRange")]
        [Min(0)]public float SecondRingRange=1;
        [UnityEngine.Serialization.FormerlySerializedAs("InnerProximityPlaybackRate")]
        [Min(.001f)]public float SecondRingPlaybackRate=0.25f;
        /// <summary>
        /// The curve's output is clamped to 0..1 before it is used as the blend between
        /// InnerPlaybackRate and SecondRingPlaybackRate.
        /// </summary>
        [Tooltip("Distance progression between the inner threshold and its optional second ring.")]public AnimationCurve InterpolationCurve=AnimationCurve.Linear(0,0,1,1);
        [Header("Proximity transition")]
        [Tooltip("Seconds to animate from the current rate when entering or leaving a proximity override. Zero changes immediately.")]
        [Min(0)]
        public float ProximityTransitionDuration = 0.1f;
        public AnimationCurve ProximityTransitionCurve =
            AnimationCurve.Linear(0, 0, 1, 1);
    }
    /// <summary>
    /// Per-emitter state that remembers the current region and last rate, so that a change of
    /// region can ease from where the rate actually was.
    /// </summary>
    internal sealed class DopplerState
    {
        /// <summary>
        /// PlaybackRate is the last rate returned, and it becomes TransitionStartRate when the
        /// region changes.
        /// </summary>
        private DopplerSettings data; private PlaybackRegion Region; private float PlaybackRate=1, TransitionStartRate;
        private float TransitionElapsed; private bool Transitioning;
        private enum PlaybackRegion{Doppler,Outer,Inner}
        /// <summary>
        /// With null settings, the previous rate and region are left as they were. Advance is only
        /// reached when Doppler settings are present.
        /// </summary>
        public void Reset(DopplerSettings settings)
        { data=settings; if(data==null)return; PlaybackRate=ClampRate(data.DefaultPitch); Region=PlaybackRegion.Doppler; Transitioning=false; }
        private static bool Finite(float value)=>!float.IsNaN(value)&&!float.IsInfinity(value);
        /// <summary>
        /// A positive approach speed lowers the rate unless inverted. For example, DefaultPitch 1,
        /// strength 1 and approach 34 give 1*(1-0.1)=0.9, while approach 400 gives a negative value
        /// that ClampRate lifts to the minimum.
        /// </summary>
        private float EvaluatePlaybackRate(float approachSpeed)
        { if(data.InvertDirection)approachSpeed=-approachSpeed; return ClampRate(data.DefaultPitch*(1-(approachSpeed*data.DopplerStrength/340))); }
        /// <summary>
        /// Regions are checked in priority order: outer beyond OuterProximityRange, then inner,
        /// then Doppler, so if both overrides match, outer wins. For example, with inner 5, ring 1
        /// and a linear curve, distance 3 gives InverseLerp 0.5, which blends rates 0.25 and 0.75
        /// to 0.5.
        /// </summary>
        private float GetTargetRate(float distance,float approachSpeed,out PlaybackRegion region)
        {
            if(data.EnableOuterProximity && distance>data.OuterProximityRange)
            { region=PlaybackRegion.Outer; return ClampRate(data.OuterProximityPlaybackRate); }
            if(data.EnableInnerProximity && distance<=data.InnerProximityDistance)
            {
                // Exactly at the inner threshold, the plain inner rate is used. If SecondRingRange
                // is at least InnerProximityDistance, every inner distance takes the second-ring
                // rate on the next line.
                region=PlaybackRegion.Inner; if(!data.EnableSecondRing || distance>=data.InnerProximityDistance)return ClampRate(data.InnerPlaybackRate);
                if(distance<=data.SecondRingRange)return ClampRate(data.SecondRingPlaybackRate);
                float progress=Mathf.Clamp01(data.InterpolationCurve.Evaluate(Mathf.InverseLerp(data.InnerProximityDistance,data.SecondRingRange,distance)));
                return InterpolateRate(data.InnerPlaybackRate,data.SecondRingPlaybackRate,progress);
            }
            region=PlaybackRegion.Doppler; return EvaluatePlaybackRate(approachSpeed);
        }
        /// <summary>
        /// Settings are reassigned on every call because the owner may swap them. The target is
        /// re-evaluated each tick, so a transition chases a moving target.
        /// </summary>
        public float Advance(DopplerSettings settings,float distance,float approachSpeed,float deltaTime)
        {
            data=settings;
            float targetRate=GetTargetRate(distance,approachSpeed,out PlaybackRegion newRegion);
            // Any change of region restarts the transition from the current rate. A duration of
            // zero snaps straight to the target.
            if(newRegion!=Region){Region=newRegion;TransitionStartRate=PlaybackRate;TransitionElapsed=0;Transitioning=data.ProximityTransitionDuration>0;}
            if(!Transitioning)return PlaybackRate=targetRate;
            TransitionElapsed+=Mathf.Max(0,deltaTime);
            // For example, with a duration of 0.1 and two 0.05 s frames, the first frame is
            // halfway along the curve and the second finishes the transition.
            if(TransitionElapsed>=data.ProximityTransitionDuration){Transitioning=false;return PlaybackRate=targetRate;}
            float progress=TransitionElapsed/data.ProximityTransitionDuration;
            // A zero-length frame gives progress 0 and bypasses the curve, so the start rate holds
            // even if the curve's value at 0 is not 0.
            progress=progress<=0?0:Mathf.Clamp01(data.ProximityTransitionCurve.Evaluate(progress));
            return PlaybackRate=InterpolateRate(TransitionStartRate,targetRate,progress);
        }
        /// <summary>
        /// The floor is MinimumPlaybackRate, but never below 0.001, and falls back to 0.001 when
        /// the minimum is NaN or infinite. Non-finite rates collapse to the floor. There is no
        /// upper bound.
        /// </summary>
        private float ClampRate(float rate)
        {
            float minimum=Finite(data.MinimumPlaybackRate)?Mathf.Max(.001f,data.MinimumPlaybackRate):.001f;
            return Finite(rate)?Mathf.Max(minimum,rate):minimum;
        }
        /// <summary>
        /// Both endpoints and the result are clamped, so a blend never falls below the floor.
        /// </summary>
        private float InterpolateRate(float start,float end,float progress)=>ClampRate(Mathf.Lerp(ClampRate(start),ClampRate(end),progress));
    }
}
