/*
 * Builds a controls settings page that holds a touch-sensitivity slider from 0.05 to 0.2 on mobile
 * builds only. Every change to the slider is written to the user settings and saved right away.
 */
namespace TelnoFen.MagicCraft
{
    public class ControlsSettingsInGameMenu : InGameMenuBase
	{

		public ControlsSettingsInGameMenu()
		{
			if (CompileConstants.MOBILE)
				AddSlider(Localisations.Get("UI_InGameMenu_Touch_Sensitivity"), InGameMenuItemCode.TouchSensitivity, 0.05f, 0.2f);

			RefreshTitles();
			SetContent(list_.transform);
		}

		protected override void ChangeSlider(InGameSliderItem sliderItem)
		{
			switch (sliderItem.code)
			{
				case InGameMenuItemCode.TouchSensitivity:
					userSettings_.touchSensitivity = sliderItem.CurrentSliderValue;
					// The save runs on every onChange, so dragging the slider saves many times.
					PersistanceManager.Save(userSettings_);
					break;
			}
		}

		protected override void ExecuteCode(InGameMenuItem item)
		{

		}
	}
}
