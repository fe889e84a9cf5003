/*
 * Provides a video settings sub-menu with full-screen and SSAO toggles, shown only on non-mobile
 * builds. The constructor reads the current full-screen state from Screen and re-applies the saved
 * SSAO choice to the camera manager, so the camera matches user settings as soon as this menu is
 * built. ExecuteCode flips the chosen option. An SSAO change is applied and saved at once, while
 * full-screen state lives only in Screen and a cached flag. RefreshTitle writes on/off text into
 * each toggle's titleValue.
 */
using TelnoFen.Infrastructure;
using UnityEngine;

namespace TelnoFen.MagicCraft
{
    public class VideoSettingsInGameMenu : InGameMenuBase
    {
        CameraManager cameraManager_;

        /// <summary>
        /// Cached full-screen state shown in the title; it is set only in the constructor and in
        /// ToggleFullscreen, so a change made elsewhere is not seen here.
        /// </summary>
        bool isFullScreen_;

        public VideoSettingsInGameMenu()
        {
            isFullScreen_ = Screen.fullScreen;

            SingletonManager.Get(out cameraManager_);
            // Applied on construction so the stored SSAO preference takes effect even if the
            // toggle is never pressed.
            cameraManager_.ToggleSSAO(userSettings_.useSSAO);

            if (!CompileConstants.MOBILE)
            {
                AddButton("UI_InGameMenu_FullScreen", InGameMenuItemType.Toggle, InGameMenuItemCode.FullScreen);
                AddButton("UI_InGameMenu_SSAO", InGameMenuItemType.Toggle, InGameMenuItemCode.SSAO);
            }

            RefreshTitles();
            SetContent(list_.transform, true, true);
        }

        protected override void ExecuteCode(InGameMenuItem item)
        {
            switch (item.code)
            {
                case InGameMenuItemCode.FullScreen:
                    ToggleFullscreen();
                    break;

                case InGameMenuItemCode.SSAO:
                    // The order is flip, apply to the camera, then persist, so the saved value
                    // always equals what the camera uses.
                    userSettings_.useSSAO = !userSettings_.useSSAO;
                    cameraManager_.ToggleSSAO(userSettings_.useSSAO);

                    PersistanceManager.Save(userSettings_);
                    break;
            }
        }

        /// <summary>
        /// Writes titleValue rather than the label text and returns false for every item, toggle or
        /// not.
        /// </summary>
        protected override bool RefreshTitle(InGameMenuItem item)
        {
            if (item.type == InGameMenuItemType.Toggle)
            {
                switch (item.code)
                {
                    case InGameMenuItemCode.FullScreen:
                        item.titleValue = GetOnOff(isFullScreen_);
                        break;

                    case InGameMenuItemCode.SSAO:
                        item.titleValue = GetOnOff(userSettings_.useSSAO);
                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// Leaving full screen only clears the flag; entering it takes the largest width and the
        /// largest height separately across all reported resolutions. For example, modes 1920x1080
        /// and 1280x1440 yield 1920x1440. An empty list leaves both at zero.
        /// </summary>
        void ToggleFullscreen()
        {
            if (Screen.fullScreen)
            {
                Screen.fullScreen = false;
                isFullScreen_ = false;
            }
            else
            {
                Vector2 availableResolution = Vector2.zero;
                Resolution[] resolutions = Screen.resolutions;
                for (int i = 0; i < resolutions.Length; ++i)
                {
                    if (resolutions[i].width > availableResolution.x)
                    {
                        availableResolution.x = resolutions[i].width;
                    }

                    if (resolutions[i].height > availableResolution.y)
                    {
                        availableResolution.y = resolutions[i].height;
                    }
                }

                // The float maxima are cast back to int for SetResolution, with full screen
                // requested.
                Screen.SetResolution((int)availableResolution.x, (int)availableResolution.y, true);
                isFullScreen_ = true;
            }
        }
    }
}
