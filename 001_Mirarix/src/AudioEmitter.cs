/*
 * Holds one pooled FMOD event instance together with the playback state that AudioManager creates,
 * reuses, ticks and disposes. Start resets the instance and applies stored values. Tick runs each
 * late frame: it syncs settings from the owning component, moves the 3D position, derives Doppler
 * pitch from frame-to-frame motion, and applies pause or mute. Active and Generation together
 * decide whether an AudioHandle still refers to this playback.
 */
using FMOD;
using FMOD.Studio; using FMODUnity;
using UnityEngine;

namespace Mirarix
{
    public sealed class AudioEmitter
    {
        internal GUID Event;
        internal EventInstance Instance;
        internal PARAMETER_DESCRIPTION[] Parameters;
        internal int Generation;
        internal bool Active;
        internal CustomAudioEmitter Owner;
        internal Transform Follow;
        internal Vector3 Position;
        internal bool MovingSource; private bool history, stopping, manualPause;
        internal float Volume = 1f, Pitch = 1f;
        internal AudioPauseMode PauseMode;
        internal DopplerSettings Doppler;
        private readonly DopplerState dopplerState = new();
        private Vector3 previousListener, previousSource;
        internal void Start()
        {
            // A reused instance is stopped immediately, and its writable parameters that are not
            // automatic or global are reset to their defaults, so no values carry over from the
            // previous playback.
            Instance.stop(STOP_MODE.IMMEDIATE); stopping = manualPause = history = false;
            foreach(var p in Parameters) if((p.flags&(PARAMETER_FLAGS.READONLY|PARAMETER_FLAGS.AUTOMATIC|PARAMETER_FLAGS.GLOBAL))==0)Instance.setParameterByID(p.id,p.defaultvalue,true);
            Instance.set3DAttributes(Position.To3DAttributes());
            Instance.setVolume(Volume); Instance.setPitch(Pitch); Instance.setPaused(false); Instance.start();
            dopplerState.Reset(Doppler);
        }
            internal bool Valid(int generation)=>Active&&Generation==generation;
        /// <summary>
        /// Stopping detaches the owner and the follow target, freezing the position so a fade-out
        /// tail stays in place. A fade-out keeps Active true until Tick sees FMOD report STOPPED.
        /// </summary>
        public void Stop(bool immediate=false)
        {
            if(!Active)return;
            if(Follow)Position=Follow.position;
            Follow=null;
            Owner=null;
            stopping=true;
            Instance.stop(immediate?STOP_MODE.IMMEDIATE:STOP_MODE.ALLOWFADEOUT);
            if(immediate)Active=false;
        }
        public void SetPaused(bool paused)=>manualPause=paused;
        public void SetVolume(float volume)
        { Volume=Mathf.Clamp01(volume); if(Owner)Owner.Volume=Volume; Instance.setVolume(Volume); }
        public void SetPitch(float pitch)
        { Pitch=Mathf.Max(.001f,pitch); if(Owner)Owner.PlaybackSpeed=Pitch; Instance.setPitch(Pitch); }
        public void SetParameter(string name,float value)
        { foreach(var p in Parameters)if((string)p.name==name){Instance.setParameterByID(p.id,value,true);return;} }
        internal void Tick(Transform listener,bool paused,float dt)
        {
            if(!Active)return;
            // The slot is freed for reuse when FMOD reports the instance stopped or the state
            // query fails.
            if(Instance.getPlaybackState(out var state)!=RESULT.OK||state==PLAYBACK_STATE.STOPPED){Active=false;Owner=null;Follow=null;return;}
            if(Owner && !stopping)
            {
                Volume=Owner.Volume; Pitch=Owner.PlaybackSpeed; PauseMode=Owner.Pause; MovingSource=Owner.SourceMotionDoppler;
                Doppler=Owner.UseCustomDoppler ? Owner.Doppler : null;
            }
            if(Follow)Position=Follow.position;
            Instance.set3DAttributes(Position.To3DAttributes());
            float distance=Vector3.Distance(listener.position,Position),pitch=Pitch;
            if(Doppler!=null)
            {
                float approach=0f;
                // Approach speed is computed only with a previous sample, a positive dt, and both
                // listener and source moving less than 5 units since the last frame, so teleports
                // produce no Doppler shift.
                if(history && dt>0 && (listener.position-previousListener).sqrMagnitude<25f && (Position-previousSource).sqrMagnitude<25f){
                    // The listener's velocity is projected onto the direction toward the source
                    // and is positive when closing in. For example, 0.5 units toward the source in
                    // 0.02 s gives 25.
                    approach=Vector3.Dot((listener.position-previousListener)/dt,(Position-listener.position).normalized);
                    if(MovingSource)approach += Vector3.Dot((Position-previousSource)/dt,(listener.position-Position).normalized);
                }
                // The final pitch is the user pitch times the Doppler multiplier.
                pitch *= dopplerState.Advance(Doppler,distance,approach,dt);
            }
            previousListener=listener.position;previousSource=Position;history=true;
            Instance.setPitch(Mathf.Max(.001f,pitch));
            // Mute mode silences the sound but keeps it playing. Pause mode pauses it. A manual
            // pause applies regardless of game pause.
            Instance.setVolume(paused&&PauseMode==AudioPauseMode.Mute?0:Volume);
            Instance.setPaused(manualPause||(paused&&PauseMode==AudioPauseMode.Pause));
        }
        internal void Dispose(){ if(Instance.isValid()){Instance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);Instance.release();} Active=false; }
    }
}
