/*
 * Accumulates scaled run time only while running and while the clock is neither paused nor
 * debug-frozen, raising Changed on each counted tick and on reset.
 */
namespace Mirarix;

using System;
using VContainer.Unity;
using UnityEngine;

public sealed class RunTimer : ITickable, IRunReset
{
    public event Action Changed;
    public float Elapsed { get; private set; }

    readonly TimeManager clock;
    bool running;

    public RunTimer(TimeManager clock)
    {
        this.clock = clock;
    }

    public void SetRunning(bool value) => running = value;

    public void Tick()
    {
        if (!running || clock.IsPausedOrDebugFrozen) return;
        // Scaled deltaTime means slow motion also slows the run timer.
        Elapsed += Time.deltaTime;
        Changed?.Invoke();
    }

    public void ResetRun()
    {
        Elapsed = 0f;
        Changed?.Invoke();
    }
}
