/*
 * Builds the top-level settings menu. The constructor creates the video, audio and controls
 * sub-menus once. It adds a language button on every platform, a video button only on non-mobile
 * builds and a controls button, then refreshes titles and installs the list as content. Clicks
 * reach ExecuteCode, which either switches the language through the content manager or toggles the
 * matching sub-menu window through the windows manager. RefreshTitle only formats the language
 * row.
 */
using System;

namespace TelnoFen.MagicCraft
{
    public class MainSettingsInGameMenu : InGameMenuBase
    {
        VideoSettingsInGameMenu videoSettingsInGameMenu_;
        AudioSettingsInGameMenu audioSettingsInGameMenu_;
        ControlsSettingsInGameMenu controlsSettingsInGameMenu_;

        WindowsManager windowsManager_;

        /// <summary>
        /// The windows manager is fetched first because ExecuteCode needs it for every sub-menu
        /// toggle.
        /// </summary>
        public MainSettingsInGameMenu()
        {
            SingletonManager.Get(out windowsManager_);

            videoSettingsInGameMenu_ = new VideoSettingsInGameMenu();
            audioSettingsInGameMenu_ = new AudioSettingsInGameMenu();
            controlsSettingsInGameMenu_ = new ControlsSettingsInGameMenu();

            AddButton("UI_InGameMenu_Language", InGameMenuItemType.Action, InGameMenuItemCode.Language);

            if (!CompileConstants.MOBILE)
            {
                AddButton("UI_InGameMenu_Video", InGameMenuItemType.Action, InGameMenuItemCode.VideoSettings);
            }

            AddButton("UI_InGameMenu_Controls", InGameMenuItemType.Action, InGameMenuItemCode.ControlsSettings);

            // Titles are refreshed only after every AddButton call, so each row added above is
            // covered.
            RefreshTitles();
            SetContent(list_.transform, true, true);
        }

        protected override void ExecuteCode(InGameMenuItem item)
        {
            switch (item.code)
            {
                case InGameMenuItemCode.Language:
                    Content.ContentManager contentManager = SingletonManager.Get<Content.ContentManager>();
                    contentManager.ChangeLanguage();
                    break;

                case InGameMenuItemCode.VideoSettings:
                    // The same sub-menu instance made in the constructor is passed on every click,
                    // so its state lasts between openings.
                    windowsManager_.ToggleWindow(videoSettingsInGameMenu_);
                    break;

                case InGameMenuItemCode.AudioSettings:
                    windowsManager_.ToggleWindow(audioSettingsInGameMenu_);
                    break;

                case InGameMenuItemCode.ControlsSettings:
                    windowsManager_.ToggleWindow(controlsSettingsInGameMenu_);
                    break;
            }
        }

        /// <summary>
        /// Only the language row is handled: the label is written directly as title and current
        /// language, for example title "Language" with lang "en" gives "Language: en", and true is
        /// returned; every other item gets false with its text untouched.
        /// </summary>
        protected override bool RefreshTitle(InGameMenuItem item)
        {
            if (item.code == InGameMenuItemCode.Language)
            {
                item.Text.text = string.Format("{0}: {1}", item.title, userSettings_.lang);
                return true;
            }

            return false;
        }
    }
}
