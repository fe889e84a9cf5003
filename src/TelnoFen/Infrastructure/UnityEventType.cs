/*
 * Seven Unity callback kinds: the three update loops, screen resize, quit, focus and pause.
 */
namespace TelnoFen.Infrastructure
{
    public enum UnityEventType
    {
        Update = 0,
        FixedUpdate = 1,
        LateUpdate = 2,
        ScreenResize = 3,
        ApplicationQuit = 4,
        ApplicationFocus = 5,
        ApplicationPause = 6
    }
}
