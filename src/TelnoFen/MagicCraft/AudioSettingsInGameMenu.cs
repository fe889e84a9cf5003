/*
 * Shows an audio settings page with no items, so ExecuteCode is never reached and does nothing.
 */
using TelnoFen.Infrastructure;

namespace TelnoFen.MagicCraft
{
    public class AudioSettingsInGameMenu : InGameMenuBase
    {

        public AudioSettingsInGameMenu()
        {
            RefreshTitles();
            SetContent(list_.transform);
        }


        protected override void ExecuteCode(InGameMenuItem item)
        {

        }
    }
}
