// Stand-in for .NET's System.Diagnostics.Stopwatch as the game's timers see it on a device, where frames take real time:
// it measures the engine's real time (frames), since the player runs frames without sleeping. It is in the global
// namespace, so the game's `using System.Diagnostics;` finds it first.
using System;
using UnityEngine;

public class Stopwatch
{
    double started;
    TimeSpan before = TimeSpan.Zero;

    public bool IsRunning { get; private set; }

    public TimeSpan Elapsed => IsRunning ? before + TimeSpan.FromSeconds(EngineHost.realNow - started) : before;

    public void Start()
    {
        if (IsRunning) return;
        started = EngineHost.realNow;
        IsRunning = true;
    }

    public void Stop()
    {
        before = Elapsed;
        IsRunning = false;
    }

    public void Reset()
    {
        before = TimeSpan.Zero;
        IsRunning = false;
    }
}
