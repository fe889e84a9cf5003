using UnityEngine;

/// <summary>
/// A quick-bar slot of the HUD: a click makes it the player's selected slot. The selection
/// toggles of the bar form one radio group.
/// </summary>
public class PlayerPanelUISlot : InventoryUISlot
{
    private const int SelectionGroup = 80;

    public UILabel bindKeyLabel;
    public UIToggle selectionToggle;

    private void Awake()
    {
        if (selectionToggle != null)
            selectionToggle.group = SelectionGroup;
    }

    protected override void Select()
    {
        slotController.SelectSlot(ObservedItem);
        selectionToggle.value = true;
    }
}
