// Stand-in for UnityEngine.Time (headless): frame time advanced by the host; reads are safe from any thread.
using System.Diagnostics;

namespace UnityEngine;

public class Time
{
    static volatile float time_, unscaled_, delta_;
    static volatile int frame_;
    static readonly Stopwatch clock_ = Stopwatch.StartNew();

    public static float time => time_;
    public static float unscaledTime => unscaled_;
    public static float deltaTime => delta_;
    public static float unscaledDeltaTime => delta_;
    public static float fixedDeltaTime => 0.02f;
    public static int frameCount => frame_;
    public static float realtimeSinceStartup => (float)clock_.Elapsed.TotalSeconds;

    internal static void Advance(float dt)
    {
        delta_ = dt;
        time_ += dt;
        unscaled_ += dt;
        frame_++;
    }

    internal static void Reset()
    {
        time_ = unscaled_ = delta_ = 0f;
        frame_ = 0;
        clock_.Restart();
    }
}
