/*
 * Schedules periodic pool housekeeping on CoreLoop.Maintaining and clears ArrayPool on Unity
 * low-memory events. Reset runs at subsystem registration, ahead of Connect at scene load, so the
 * pool starts empty with a fresh timer. Maintain then works at most once per second, trimming
 * ArrayPool and running any purge requested by the pass before.
 */
using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Connects pool housekeeping to the explicit core loop and low-memory events.
    /// </summary>
    internal static class ArrayPoolMaintenance
    {
        static uint lastTick;
        static bool purgePending;
        static TickHandle maintenance;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Connect()
        {
            CoreLoop.Maintaining.Toggle(ref maintenance, Maintain, true);
            // Removing first keeps a single subscription if Connect runs again.
            Application.lowMemory -= ArrayPool.Clear;
            Application.lowMemory += ArrayPool.Clear;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Reset()
        {
            ArrayPool.Clear();
            lastTick = (uint)Environment.TickCount;
        }

        static void Maintain()
        {
            uint tick = (uint)Environment.TickCount;

            // Unsigned subtraction keeps the elapsed time correct across TickCount wraparound.
            if (tick - lastTick < 1000)
                return;

            lastTick = tick;

            if (purgePending)
                NativeHeap.Purge();

            ArrayPool.Trim();

            purgePending = WorkerPool.MaintainScratch(Environment.TickCount,
                (int)(ArrayPool.IdleRetentionSeconds * 1000.0));
        }
    }
}
