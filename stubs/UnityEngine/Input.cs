// Stand-in for UnityEngine.Input (headless): keys, mouse buttons, axes and mouse position set by the host.
using System.Collections.Generic;

namespace UnityEngine;

public class Input
{
    static readonly HashSet<KeyCode> held_ = new HashSet<KeyCode>(), down_ = new HashSet<KeyCode>(), up_ = new HashSet<KeyCode>();
    internal static readonly HashSet<KeyCode> release_ = new HashSet<KeyCode>();
    internal static readonly Dictionary<string, float> axes_ = new Dictionary<string, float>();

    public static bool GetKey(KeyCode key) => held_.Contains(key);
    public static bool GetKeyDown(KeyCode key) => down_.Contains(key);
    public static bool GetKeyUp(KeyCode key) => up_.Contains(key);
    public static bool GetMouseButtonDown(int button) => down_.Contains(KeyCode.Mouse0 + button);
    public static bool GetMouseButtonUp(int button) => up_.Contains(KeyCode.Mouse0 + button);
    public static float GetAxis(string axisName) => axes_.TryGetValue(axisName, out float v) ? v : 0f;
    public static Vector3 mousePosition { get; internal set; }

    internal static void Set(KeyCode key, bool down)
    {
        if (down ? held_.Add(key) : held_.Remove(key)) (down ? down_ : up_).Add(key);
    }

    // End of frame: edges seen this frame are cleared; keys pressed by PressKey go up for the next frame.
    internal static void EndFrame()
    {
        down_.Clear();
        up_.Clear();
        foreach (var k in release_) Set(k, false);
        release_.Clear();
    }

    internal static void Reset()
    {
        held_.Clear(); down_.Clear(); up_.Clear(); release_.Clear(); axes_.Clear();
        mousePosition = Vector3.zero;
    }
}
