using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

/// <summary>
/// Runs the stand-in engine's frames until a condition holds or the time is up.
/// </summary>
static class TestFrames
{
    public static bool Pump(Func<bool> until, int milliseconds = 30000)
    {
        var watch = Stopwatch.StartNew();
        while (!until())
        {
            if (watch.ElapsedMilliseconds > milliseconds)
                return false;
            Host.Frame();
            Thread.Sleep(1);
        }
        return true;
    }
}
