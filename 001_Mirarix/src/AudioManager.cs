/*
 * Pools FMOD event instances per event GUID for VContainer, which drives its Initialize, LateTick
 * and Dispose. Initialize prewarms configured and registered events. After that, Play hands out an
 * inactive pooled emitter, grows the pool by one when all are busy, and stamps it with a new
 * generation. LateTick advances every emitter with unscaled time and the clock's pause state, and
 * Dispose releases every instance. Play returns a default handle until Initialize has run and
 * SetGameplayEnabled(true) has been called.
 */
using System;
using System.Collections.Generic;
using FMOD.Studio;using FMODUnity;
using UnityEngine;
using VContainer.Unity;

namespace Mirarix
{
    public sealed class AudioManager : IInitializable, ILateTickable, IDisposable
    {
        private readonly AudioSettings settings; private readonly TimeManager clock; private readonly AudioListenerBinding listener;
        private readonly List<CustomAudioEmitter> registered=new(); private readonly List<AudioEmitter> emitters=new();
        private readonly Dictionary<FMOD.GUID,int> capacities=new(); private bool ready,gameplayEnabled;
        public AudioManager(AudioSettings settings,TimeManager clock,AudioListenerBinding listener){
            this.settings=settings;this.clock=clock;this.listener=listener;
        }
        /// <summary>
        /// Components registered before Initialize are prewarmed there. Later ones are prewarmed
        /// immediately.
        /// </summary>
        public void Register(CustomAudioEmitter emitter){ if(!registered.Contains(emitter))registered.Add(emitter); if(ready)Prewarm(emitter.Event,settings.InstancesPerEvent); }
        public void Unregister(CustomAudioEmitter emitter)=>registered.Remove(emitter);
        public void Initialize(){
            foreach(var p in settings.AdditionalEvents)Prewarm(p.Event,p.Capacity);
                foreach(var e in registered)if(e)Prewarm(e.Event,settings.InstancesPerEvent); ready=true;
        }
        public void Prewarm(EventReference sound,int count)
        {
            // capacities records how many instances exist per event, and only the difference is
            // created. For example, with 4 existing and a count of 6, two are added. Counts below
            // 1 become 1.
            if(sound.IsNull)return; capacities.TryGetValue(sound.Guid,out int first); count=Mathf.Max(1,count); if(first>=count)return;
            var description=RuntimeManager.GetEventDescription(sound); description.loadSampleData();
            description.getParameterDescriptionCount(out int parameterCount); var parameters=new PARAMETER_DESCRIPTION[parameterCount];
            for(int i=0;i<parameterCount;i++)description.getParameterDescriptionByIndex(i,out parameters[i]);
            // All instances of one event share the same parameter description array.
            for(int i=first;i<count;i++){ description.createInstance(out var instance); emitters.Add(new AudioEmitter{Event=sound.Guid,Instance=instance,Parameters=parameters}); instance.set3DAttributes(Vector3.zero.To3DAttributes()); }
            capacities[sound.Guid]=count;
        }
        public AudioHandle Play(EventReference sound,Transform follow=null,float volume=1,float pitch=1,
            AudioPauseMode pause=AudioPauseMode.Continue,DopplerSettings doppler=null,bool movingSource=false,
            CustomAudioEmitter owner=null)
        {
            if(!ready || !gameplayEnabled || sound.IsNull)return default;
            if(!capacities.ContainsKey(sound.Guid))Prewarm(sound,settings.InstancesPerEvent);
            AudioEmitter e=null;foreach(var x in emitters){if(x.Event.Equals(sound.Guid)&&!x.Active){e=x;break;}}
            // Asking for capacity plus one appends exactly one emitter, which is therefore the
            // last in the list.
            if(e==null){Prewarm(sound,capacities[sound.Guid]+1);e=emitters[^1];}
            // The generation is bumped on every reuse and kept nonzero if it wraps. Without a
            // follow target, the sound starts at the listener's position.
            e.Generation++;if(e.Generation==0)e.Generation=1;e.Owner=owner;e.Follow=follow;e.Position=follow?follow.position:listener.Transform.position;e.Volume=volume;e.Pitch=Mathf.Max(.001f,pitch);e.PauseMode=pause;e.Doppler=doppler;e.MovingSource=movingSource;e.Active=true;e.Start();
            return new AudioHandle(e,e.Generation);
        }
        public AudioHandle PlayAt(EventReference sound,Vector3 position)
        { var handle=Play(sound); if(handle.IsValid){handle.Emitter.Position=position;handle.Emitter.Instance.set3DAttributes(position.To3DAttributes());} return handle; }
        /// <summary>
        /// Disabling gameplay audio also cuts every playing sound immediately.
        /// </summary>
        public void SetGameplayEnabled(bool value){ gameplayEnabled=value; if(!value)StopAll(true); }
        public void StopAll(bool immediate=false){ foreach(var e in emitters)e.Stop(immediate); }
        public void RestartSceneEmitters()
        {
            foreach(var emitter in registered)
                if(emitter)emitter.RestartAfterRunReset();
        }
        /// <summary>
        /// Skipped while the listener transform is missing or destroyed.
        /// </summary>
        public void LateTick(){ if(!ready || !listener.Transform)return; foreach(var e in emitters)e.Tick(listener.Transform,clock.IsPausedOrDebugFrozen,Time.unscaledDeltaTime); }
        public void Dispose(){ ready=false;foreach(var e in emitters)e.Dispose();emitters.Clear();registered.Clear();capacities.Clear(); }
    }
}
