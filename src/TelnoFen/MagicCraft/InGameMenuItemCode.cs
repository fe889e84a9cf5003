/*
 * Menu entry codes numbered from Quit = 0 by declaration order, so inserting a member shifts all
 * later numbers.
 */
namespace TelnoFen.MagicCraft
{
    public enum InGameMenuItemCode
    {
        Quit = 0,
        Logout,
        Login,
        Restart,
        MainSettings,
        Language,
        VideoSettings,
        SSAO,
        FullScreen,
        AudioSettings,
        ControlsSettings,
        TouchSensitivity
    }
}
