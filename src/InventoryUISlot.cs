using TelnoFen.MagicCraft.Logic;
using TelnoFen.MagicCraft.Models;
using UnityEngine;

/// <summary>
/// The view of one slot. A movable, non-empty slot can be dragged: dropped on another slot its
/// items move there (or the two swap, as SlotLogic judges), dropped on a window's drop surface
/// they go to loot. A click shows the item's description, or, while a backpack slot is picked
/// (BackpackUISlot), moves the picked slot's items here. A redraw cancels the drag.
/// </summary>
public class InventoryUISlot : MonoBehaviour
{
    private static InventoryUISlot dragged_;

    public SlotModel ObservedItem;
    public SlotController slotController;
    public int slotID;
    public UISprite emptySprite;
    public UILabel label;
    public UISprite icon;
    public string itemName;
    public bool IsMovable = true;

    public static void StopDrag()
    {
        dragged_ = null;
    }

    protected virtual bool IsCraftCell
    {
        get { return false; }
    }

    protected virtual void OnClick()
    {
        if (ObservedItem == null)
        {
            return;
        }
        var picked = BackpackUISlot.Picked;
        if (picked != null && picked != this)
        {
            BackpackUISlot.ClearCurrentSelection();
            PutFrom(picked);
            return;
        }
        slotController.UpdateSelectedItemDescription(ObservedItem.artikul);
        Select();
    }

    protected virtual void Select()
    {
    }

    protected void OnDragStart()
    {
        dragged_ = IsMovable && ObservedItem != null && !ObservedItem.IsEmpty ? this : null;
    }

    protected void OnDrop(GameObject go)
    {
        var source = go == null ? null : go.GetComponent<InventoryUISlot>();
        if (source == null || source != dragged_ || source == this || ObservedItem == null)
        {
            return;
        }
        StopDrag();
        PutFrom(source);
    }

    /// <summary>
    /// Takes the craft result here, or moves or swaps the source's items here; a craft grid
    /// involved is checked for a recipe afterwards.
    /// </summary>
    protected virtual void PutFrom(InventoryUISlot source)
    {
        if (source is CraftResultUISlot)
        {
            if (source.IsMovable)
                slotController.TakeCraftResult(ObservedItem);
            return;
        }
        int accepted;
        var verdict = SlotLogic.CanMoveSwapSlot(source.ObservedItem, ObservedItem, source.ObservedItem.count, out accepted);
        if (verdict == MoveSwapError.Move)
            slotController.MoveSlot(source.ObservedItem, ObservedItem, accepted);
        else if (verdict == MoveSwapError.Swap)
            slotController.SwapSlots(source.ObservedItem, ObservedItem);
        if (IsCraftCell || source.IsCraftCell)
            slotController.CheckCraftRecipe();
    }

    /// <summary>
    /// Called on the dragged slot when it is dropped outside every slot.
    /// </summary>
    public void DropCurrentItemToLoot()
    {
        if (this != dragged_ || ObservedItem == null || this is CraftResultUISlot)
        {
            return;
        }
        StopDrag();
        slotController.DropSlotToLoot(ObservedItem, IsCraftCell);
        if (IsCraftCell)
            slotController.CheckCraftRecipe();
    }
}
