/*
 * Builds and refreshes the square crafting grid view for either the backpack or a workbench. The
 * constructor creates one CraftUISlot per cell in the grid table, wires up the result slot, and
 * subscribes to the craft manager's result-changed and result-taken events. Every redraw reads the
 * craft manager's current mediator, which owns the cell models, the result slot and the craft
 * state. The result slot can be dragged only in the CanCraft state. Clear must be called before
 * the view goes away, so the manager stops calling into it.
 */
using System;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.Logic;
using TelnoFen.MagicCraft.Managers;
using TelnoFen.MagicCraft.Models;

public class CraftController : SlotController
{
    #region Fields

    CraftManager craftManager_;

    public CraftResultUISlot resultCraftSlotView;

    #endregion Fields

    #region Constructors

    public CraftController(CraftSubwindowHierarchy subwindowHierarchy, bool isBackpackCraft)
    {
        // prefabsManager_ is already set here, because the parameterless base constructor runs
        // first.
        SingletonManager.Get <CraftManager>(out craftManager_);

        int count = isBackpackCraft ? ContentMap.ClientSettings.backpackCraftSize : ContentMap.ClientSettings.workbenchCraftSize;

        // This is the side length of the grid, so count must be a perfect square: 9 gives 3
        // columns and 3 by 3 slots.
        int rowLength = (int)Math.Sqrt(count);
        subwindowHierarchy.CraftContentsTable.columns = rowLength;

        slotsView_ = new InventoryUISlot[count];

        int index = 0;

        for (int i = 0; i < rowLength; i++)
        {
            for (int j = 0; j < rowLength; j++)
            {
                var newSlot = prefabsManager_.InstantiateNGUIIn<CraftUISlot>(PrefabNamesNGUI.UICraftSlot, subwindowHierarchy.CraftContentsTable.gameObject);

                newSlot.slotController = this;
                // Slot IDs run row by row from 0 to count - 1. They match the array position.
                newSlot.slotID = index;

                slotsView_[index] = newSlot;

                index++;
            }
        }
        subwindowHierarchy.CraftContentsTable.Reposition();

        resultCraftSlotView = subwindowHierarchy.CraftResultSlot;
        resultCraftSlotView.slotController = this;

        craftManager_.OnResultCraftSlotChanged += OnResultCraftSlotChanged;
        craftManager_.OnCraftGetResult += OnCraftGetResult;

        descriptionLabel_ = subwindowHierarchy.DescriptionLabel;
        UpdateView();
    }

    void OnResultCraftSlotChanged(object sender, EventArgs e)
    {
		// No mediator may be active, or one of another grid. Without this guard, CheckCraftState would dereference null.
		if (!HasOwnMediator())
		{
			return;
		}

        FillSlotView(resultCraftSlotView, this.craftManager_.currentMediator.resultCraftSlot);

        CheckCraftState();
    }

    /// <summary>
    /// A mediator is active and it is of this window's grid.
    /// </summary>
    bool HasOwnMediator()
    {
        return craftManager_.currentMediator != null && craftManager_.currentMediator.craftSlotsCount == slotsView_.Length;
    }

    void OnCraftGetResult(object sender, EventArgs e)
    {
        UpdateView();
    }

    void CheckCraftState()
    {
        // Any other state leaves IsMovable as it was.
        switch (craftManager_.currentMediator.craftState)
        {
            case CraftState.Initial:
                resultCraftSlotView.IsMovable = false;
                break;

            case CraftState.CanCraft:
                resultCraftSlotView.IsMovable = true;
                break;
        }
    }
    public override void UpdateView()
    {
        // Skips the redraw when the mediator belongs to a grid of another size, so views are never
        // paired with models of a different grid.
        if (!HasOwnMediator())
        {
            return;
        }

        CraftSlotModel[][] craftSlots = craftManager_.currentMediator.craftSlots;

        for (int i = 0; i < craftManager_.currentMediator.sideSize; i++)
        {
            for (int j = 0; j < craftManager_.currentMediator.sideSize; j++)
            {
                var newSlot = craftSlots[i][j];

                // Each view is chosen by the model's own index, not by the loop position.
                slotsView_[newSlot.index].ObservedItem = newSlot;

                FillSlotView(slotsView_[newSlot.index], newSlot);
            }
        }
        resultCraftSlotView.ObservedItem = craftManager_.currentMediator.resultCraftSlot;

        FillSlotView(resultCraftSlotView, craftManager_.currentMediator.resultCraftSlot);

        CheckCraftState();
    }
    #endregion Constructors

    #region Public methods

    public void OnClose()
    {
        craftManager_.DropCraftConsumables();
    }
    #endregion Public methods

    #region OnDestroy
    public override void Clear()
    {
        base.Clear();
        // Both handlers are detached so the craft manager no longer calls into a cleared
        // controller.
        craftManager_.OnResultCraftSlotChanged -= OnResultCraftSlotChanged;
        craftManager_.OnCraftGetResult -= OnCraftGetResult;

        UnityEngine.Object.Destroy(resultCraftSlotView);
        resultCraftSlotView = null;
    }
    #endregion 
}
