// Stand-in for UnityEngine.LowLevel.PlayerLoop and PlayerLoopSystem, and the player loop's phase types in
// UnityEngine.PlayerLoop (Unity engine core module); written from Unity's documentation and this project's callers,
// not Unity's code. The current loop starts as the stand-in host's default loop (StandIn.Host), whose phases hold
// the host's own steps; each frame the host runs the current loop's systems in order, so a system set into it runs
// where it stands. The loop as set stays for the process, across host resets, as a player keeps it.
using System;

namespace UnityEngine.LowLevel
{
    public static class PlayerLoop
    {
        internal static PlayerLoopSystem s_Current = StandIn.Host.DefaultLoop();

        /// <summary>A copy of the loop that runs: changing it changes nothing until it is set.</summary>
        public static PlayerLoopSystem GetCurrentPlayerLoop() => Copy(s_Current);

        /// <summary>The loop runs from the next system the host starts; a frame under way finishes the loop it began.</summary>
        public static void SetPlayerLoop(PlayerLoopSystem loop) => s_Current = Copy(loop);

        static PlayerLoopSystem Copy(PlayerLoopSystem system)
        {
            if (system.subSystemList != null) system.subSystemList = Array.ConvertAll(system.subSystemList, Copy);
            return system;
        }
    }

    /// <summary>One system of the loop: its delegate runs, then its subsystems in order.</summary>
    public struct PlayerLoopSystem
    {
        public Type type;
        public PlayerLoopSystem[] subSystemList;
        public UpdateFunction updateDelegate;

        public delegate void UpdateFunction();
    }
}

namespace UnityEngine.PlayerLoop
{
    public struct Initialization { }
    public struct EarlyUpdate { }
    /// <summary>Runs once for each fixed step due in the frame.</summary>
    public struct FixedUpdate { }
    public struct Update { }
    public struct PreLateUpdate { }

    public struct PostLateUpdate
    {
        /// <summary>Where Canvas.willRenderCanvases is raised.</summary>
        public struct PlayerUpdateCanvases { }
    }
}
