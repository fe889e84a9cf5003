using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft;

/// <summary>
/// The inventory window's backpack page: the backpack's slots and the description of the item
/// clicked. It redraws each time it is shown.
/// </summary>
public class BackpackSubwindow : GameSubwindow
{
    public BackpackSubwindowHierarchy windowHierarchy;

    private readonly SlotController slotController_;

    public BackpackSubwindow()
    {
        PrefabsManager prefabsManager;
        NGUIManager nguiManager;
        SingletonManager.Get(out prefabsManager);
        SingletonManager.Get(out nguiManager);
        windowHierarchy = prefabsManager.InstantiateNGUIIn<BackpackSubwindowHierarchy>(PrefabNamesNGUI.UIBackpackSubwindow, nguiManager.UiRoot.gameObject);
        container = windowHierarchy.gameObject;
        windowHierarchy.BackpackTitle.text = Localisations.Get("UI_LeftSideMenu_BackPack");
        slotController_ = new SlotController('b', windowHierarchy.ContentsTable, windowHierarchy.DescriptionLabel);
    }

    public override void Show()
    {
        base.Show();
        slotController_.UpdateView();
    }

    public void Clear()
    {
        slotController_.Clear();
    }
}
