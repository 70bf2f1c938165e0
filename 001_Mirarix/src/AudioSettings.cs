/*
 * ScriptableObject asset holding the prewarm count used for every event plus extra events with
 * their own capacities, and a small wrapper that supplies the listener transform to AudioManager.
 */
using UnityEngine;

namespace Mirarix
{
    [CreateAssetMenu(menuName="MIRARIX/Audio Settings")]
    public sealed class AudioSettings : ScriptableObject
    {
        [Tooltip("Initial reusable instances only. This does not limit concurrent playback; FMOD owns instance limits.")]
        [InspectorName("Prewarm Instances Per Event"),Min(1)]
        public int InstancesPerEvent=4; public AudioEventPool[] AdditionalEvents=System.Array.Empty<AudioEventPool>();
    }
    public sealed class AudioListenerBinding
    {
        public Transform Transform { get; }
        public AudioListenerBinding(Transform transform){ Transform=transform; }
    }
}
