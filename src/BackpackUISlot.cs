using UnityEngine;

/// <summary>
/// A backpack or storage slot. Without drag and drop, a click picks the slot (its selection
/// sprite lights) and a click on another slot moves the picked items there; a click on the picked
/// slot, or a redraw, drops the pick.
/// </summary>
public class BackpackUISlot : InventoryUISlot
{
    public UISprite selection;

    internal static BackpackUISlot Picked { get; private set; }

    public static void ClearCurrentSelection()
    {
        if (Picked != null)
            Picked.selection.enabled = false;
        Picked = null;
    }

    private void Awake()
    {
        if (selection != null)
            selection.enabled = false;
    }

    protected override void Select()
    {
        bool was = Picked == this;
        ClearCurrentSelection();
        if (!was && !ObservedItem.IsEmpty)
        {
            Picked = this;
            selection.enabled = true;
        }
    }
}
