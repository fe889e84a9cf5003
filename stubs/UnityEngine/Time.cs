// Stand-in for UnityEngine.Time (headless): frame time advanced by the host; reads are safe from any thread.
namespace UnityEngine;

public class Time
{
    static volatile float time_, delta_;

    public static float time => time_;
    public static float unscaledTime => time_;
    public static float deltaTime => delta_;
    public static float fixedDeltaTime => 0.02f;

    internal static void Advance(float dt)
    {
        delta_ = dt;
        time_ += dt;
    }

    internal static void Reset()
    {
        time_ = delta_ = 0f;
    }
}
