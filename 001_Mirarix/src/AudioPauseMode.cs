/*
 * Enum giving three audio pause behaviours: Pause, Continue and Mute.
 */
namespace Mirarix
{
    public enum AudioPauseMode
    {
        Pause = 0,
        Continue = 1,
        Mute = 2
    }
}
