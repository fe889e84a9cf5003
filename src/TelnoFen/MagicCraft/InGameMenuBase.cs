/*
 * Provides the shared machinery for list-style in-game menus. The constructor creates an NGUI list
 * window under the UI root. Subclasses then add buttons and sliders to its grid and call
 * RefreshTitles and SetContent. Clicks are routed by item type: GameState items load their state,
 * while Action and Toggle items go to the subclass's ExecuteCode and then have every title
 * redrawn. Button items are kept in items_, keyed by their code.
 */
using TelnoFen.Infrastructure;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelnoFen.MagicCraft
{
	public class InGameMenuItem
	{
		public string title;
		public InGameMenuItemType type;
		public InGameMenuItemCode code;

		/// <summary>
		/// For Toggle items this text is shown after the title as "title: value".
		/// </summary>
		internal string titleValue;

		internal UIButton button;
		public UILabel Text { get; internal set; }

		public MagicCraft.GameStates.GameStateType gameStateType;

		public InGameMenuItem(string title, InGameMenuItemType type, InGameMenuItemCode code)
		{
			// The parameter is a localisation key and is replaced by its localized text before it
			// is stored, so title holds display text rather than the key.
			title = Localisations.Get(title);

			this.title = title;
			this.code = code;
			this.type = type;
		}
	}

	public abstract class InGameMenuBase : GameWindow
	{
		protected PrefabsManager prefabsManager_;

		protected NGUIManager nguiManager_;

		protected PersistanceUserSettings userSettings_;

		protected Dictionary<InGameMenuItemCode, InGameMenuItem> items_;

		protected UIWindowWithListHierarchy list_;

		protected abstract void ExecuteCode(InGameMenuItem item);

		protected InGameMenuBase() : base(true, true)
		{
			SingletonManager.Get(out prefabsManager_);
			SingletonManager.Get(out nguiManager_);

			PersistanceManager.Get(out userSettings_);


			list_ = prefabsManager_.InstantiateNGUIIn<UIWindowWithListHierarchy>(PrefabNamesNGUI.UIWindowWithList, nguiManager_.UiRoot.gameObject);

			list_.background.gameObject.SetActive(false);

			// Every row in the grid gets a fixed cell of 220 by 45.
			list_.grid.cellHeight = 45f;
			list_.grid.cellWidth = 220f;

			items_ = new Dictionary<InGameMenuItemCode, InGameMenuItem>();

		}

		protected virtual void ChangeSlider(InGameSliderItem sliderItem) { }
		
		/// <summary>
		/// A subclass returns true to take over an item's label, and the default formatting below
		/// is then skipped for that item.
		/// </summary>
		protected virtual bool RefreshTitle(InGameMenuItem item) { return false; }

		protected void RefreshTitles()
		{
			foreach (InGameMenuItem item in items_.Values)
			{
				if (RefreshTitle(item))
					continue;
				
				if (item.type == InGameMenuItemType.Toggle)
				{
					item.Text.text = string.Format("{0}: {1}", item.title, item.titleValue);
				}
				else
				{
					item.Text.text = item.title;
				}
			}

			list_.grid.enabled = true;
		}

		/// <summary>
		/// Sliders are not added to items_, so RefreshTitles never touches them, and they are saved
		/// through ChangeSlider.
		/// </summary>
		protected void AddSlider(string title, InGameMenuItemCode code, float minVal, float maxVal)
		{
			InGameSliderItem sliderItem = new InGameSliderItem(title, prefabsManager_.InstantiateNGUIIn<UISliderHierarchy>(PrefabNamesNGUI.UIBaseSlider, list_.grid.gameObject), code, minVal, maxVal);
			// The saved value is applied before the onChange listener is attached, so loading it
			// does not call ChangeSlider.
			SetSliderValue(sliderItem);
			EventDelegate.Add(sliderItem.sliderHierarchy.slider.onChange, () => ChangeSlider(sliderItem));
		}

		private void SetSliderValue(InGameSliderItem sliderItem)
		{
			switch (sliderItem.code)
			{
				case InGameMenuItemCode.TouchSensitivity:
					sliderItem.CurrentSliderValue = userSettings_.touchSensitivity;
					break;
			}
		}

		protected void AddButton(string title, InGameMenuItemType type, InGameMenuItemCode code)
		{
			InGameMenuItem item = new InGameMenuItem(title, type, code);
			// Dictionary.Add throws on a duplicate key, so each code can appear only once per
			// menu, and no button is created for the duplicate.
			items_.Add(code, item);
			item.button = prefabsManager_.InstantiateNGUIIn<UIButton>(PrefabNamesNGUI.UIWideButtonGreen, list_.grid.gameObject);
			EventDelegate.Add(item.button.onClick, () => HandleMenuButtonClick(item));
			item.Text = item.button.GetComponentInChildren<UILabel>();
			// The label sits at depth 6, one above the button's 5, so it is drawn on top.
			item.button.GetComponent<UIWidget>().depth = 5;
			item.Text.GetComponent<UIWidget>().depth = 6;
		}
		private void HandleMenuButtonClick(InGameMenuItem item)
		{
			switch (item.type)
			{
				case InGameMenuItemType.GameState:
					// GameState items bypass ExecuteCode and do not refresh titles.
					GameStates.GameStateSwitcher.LoadGameStateAsync(item.gameStateType);
					break;
				case InGameMenuItemType.Toggle:
					ExecuteCode(item);
					RefreshTitles();
					break;
				case InGameMenuItemType.Action:
					ExecuteCode(item);
					RefreshTitles();
					break;
			}
		}

		protected string GetOnOff(bool value)
		{
			// Returns the localized On or Off text, for use as a Toggle item's titleValue.
			string uiTextKey = value ? "UI_InGameMenu_On" : "UI_InGameMenu_Off";
			return Localisations.Get(uiTextKey);
		}
	}
}
