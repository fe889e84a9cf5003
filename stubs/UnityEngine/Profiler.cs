// Stand-in for UnityEngine.Profiling.Profiler (headless): samples are no-ops.
namespace UnityEngine.Profiling;

public sealed class Profiler
{
    public static void BeginSample(string name) { }
    public static void EndSample() { }
}
