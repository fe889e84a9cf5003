/*
 * Wraps one CraftSubwindow, built with the backpack-craft flag off, inside this window's own
 * prefab, and passes the page's recipe-library clicks on as this window's event. The window's
 * visibility drives the page, and Clear unhooks the forwarding before clearing the page's
 * controllers.
 */
using System;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft;

/// <summary>
/// A building's craft window: a craft page of the workbench's size for the grid that the
/// buildings manager selected. It shares the inventory's exclusive group.
/// </summary>
public class CraftWindow : GameWindow
{
    private readonly CraftWindowHierarchy windowHierarchy_;
    private readonly CraftSubwindow craftSubwindow_;

    public event EventHandler<EventArgs> OnRecipeLibraryClicked;

    public CraftWindow() : base(true, true)
    {
        exclusiveGroup = 1;
        PrefabsManager prefabsManager;
        NGUIManager nguiManager;
        SingletonManager.Get(out prefabsManager);
        SingletonManager.Get(out nguiManager);
        windowHierarchy_ = prefabsManager.InstantiateNGUIIn<CraftWindowHierarchy>(PrefabNamesNGUI.UICraftWindow, nguiManager.UiRoot.gameObject);
        craftSubwindow_ = new CraftSubwindow(false);
        craftSubwindow_.OnRecipeLibraryButtonClicked += HandleRecipeLibraryClick;
        // The page's hierarchy goes under this window's hierarchy before that hierarchy becomes
        // the content, so the page moves and shows with the window.
        SetParent(craftSubwindow_.windowHierarchy.transform, windowHierarchy_.transform);
        SetContent(windowHierarchy_.transform, false, true);
        ViewChanged += HandleViewChanged;
    }

    private void HandleRecipeLibraryClick(object sender, EventArgs e)
    {
        if (OnRecipeLibraryClicked != null)
            OnRecipeLibraryClicked(this, e);
    }

    private void HandleViewChanged(object sender, BoolEventArguments e)
    {
        // Visible is read instead of the event argument; hiding a page that is already hidden
        // leaves the grid alone, because CraftSubwindow.Hide closes the grid only when its
        // container was active.
        if (Visible)
            craftSubwindow_.Show();
        else
            craftSubwindow_.Hide();
    }

    public override void Clear()
    {
        base.Clear();
        craftSubwindow_.OnRecipeLibraryButtonClicked -= HandleRecipeLibraryClick;
        craftSubwindow_.Clear();
    }
}
