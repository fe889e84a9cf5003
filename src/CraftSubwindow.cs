using System;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft;

/// <summary>
/// A craft page: the craft grid of the current mediator with its result, the backpack beside it
/// and the recipe library button. Closing the page (hiding it while shown) drops what is left in
/// the grid.
/// </summary>
public class CraftSubwindow : GameSubwindow
{
    public CraftSubwindowHierarchy windowHierarchy;

    private readonly CraftController craftController_;
    private readonly SlotController backpackController_;

    public event EventHandler<EventArgs> OnRecipeLibraryButtonClicked;

    public CraftSubwindow(bool isBackpackCraft)
    {
        PrefabsManager prefabsManager;
        NGUIManager nguiManager;
        SingletonManager.Get(out prefabsManager);
        SingletonManager.Get(out nguiManager);
        windowHierarchy = prefabsManager.InstantiateNGUIIn<CraftSubwindowHierarchy>(PrefabNamesNGUI.UICraftSubwindow, nguiManager.UiRoot.gameObject);
        container = windowHierarchy.gameObject;
        windowHierarchy.CraftTitle.text = Localisations.Get("UI_Craft_Title");
        windowHierarchy.BackpackTitle.text = Localisations.Get("UI_LeftSideMenu_BackPack");
        // Crafting here is instant: there is nothing to start and no time to wait.
        windowHierarchy.StartCraftButton.gameObject.SetActive(false);
        windowHierarchy.Timer.gameObject.SetActive(false);
        craftController_ = new CraftController(windowHierarchy, isBackpackCraft);
        backpackController_ = new SlotController('b', windowHierarchy.BackpackContentsTable, windowHierarchy.DescriptionLabel);
        EventDelegate.Set(windowHierarchy.RecipeLibraryButton.onClick, HandleRecipeLibraryClick);
        container.SetActive(false);
    }

    private void HandleRecipeLibraryClick()
    {
        if (OnRecipeLibraryButtonClicked != null)
            OnRecipeLibraryButtonClicked(this, EventArgs.Empty);
    }

    public override void Show()
    {
        base.Show();
        craftController_.UpdateView();
        backpackController_.UpdateView();
    }

    public override void Hide()
    {
        bool shown = container.activeSelf;
        base.Hide();
        if (shown)
            craftController_.OnClose();
    }

    public void Clear()
    {
        craftController_.Clear();
        backpackController_.Clear();
    }
}
