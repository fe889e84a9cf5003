/*
 * Mirrors one storage of the slot manager, chosen by a char key, as a set of NGUI slot views, and
 * forwards player actions to the managers. The main constructor creates one view per slot model
 * and stores it at the model's index. It then redraws everything and subscribes to slot-view
 * updates, to player-panel slot updates (panel slots only) and to button presses. Views call back
 * into SelectSlot, SwapSlots, MoveSlot, DropSlotToLoot and the craft helpers, which delegate to
 * SlotManager or to the craft manager's current mediator. The parameterless constructor serves
 * CraftController, which builds its own views. Clear detaches the handlers and releases the views.
 */
using System.Collections.Generic;

using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.Logic;
using TelnoFen.MagicCraft.Managers;
using TelnoFen.MagicCraft.Models;

public class SlotController
{
    #region Fields

    protected InventoryUISlot[] slotsView_;

    /// <summary>
    /// This is the key into slotManager_.slots. The craft constructor leaves it at its default, and
    /// CraftController overrides UpdateView instead.
    /// </summary>
    readonly char storageType_;
    
    protected UILabel descriptionLabel_;

    protected SlotManager slotManager_;

    protected PrefabsManager prefabsManager_;

    protected NGUIManager nguiManager_;

    protected InputManager inputManager_;

    CraftManager craftManager_;

    /// <summary>
    /// Index of the slot last selected through this controller. It starts at 0.
    /// </summary>
    public int currentSelectedSlotIndex = 0;

    public int slotCount;

    public PrefabNamesNGUI slotType;

    #endregion Fields

    #region Constructors

    public SlotController(char storageType,
                          UITable contentsTable,
                          UILabel descriptionLabel = null,
                          PrefabNamesNGUI uiSlotType = PrefabNamesNGUI.UIInventorySlot)
    {
        SingletonManager.Get <SlotManager>(out slotManager_);
        SingletonManager.Get <PrefabsManager>(out prefabsManager_);
        SingletonManager.Get <NGUIManager>(out nguiManager_);
        SingletonManager.Get <InputManager>(out inputManager_);
        SingletonManager.Get <CraftManager>(out craftManager_);

        storageType_     = storageType;
        descriptionLabel_ = descriptionLabel;

        slotType = uiSlotType;

        List <SlotModel> storageSlots = slotManager_.slots[storageType_];

        slotsView_ = new InventoryUISlot[storageSlots.Count];

        slotCount = storageSlots.Count;
        int itemCounter = 0;
        foreach (SlotModel slot in storageSlots)
        {
            itemCounter++;
            
            InventoryUISlot newSlot = prefabsManager_.InstantiateNGUIIn <InventoryUISlot>(uiSlotType, contentsTable.gameObject);

            newSlot.ObservedItem   = slot;
            newSlot.slotController = this;
            newSlot.slotID         = slot.index;

            // Views are stored by model index, not by loop order. The indexes must cover 0 to
            // Count - 1 without repeats: a repeat overwrites one view and leaves another entry
            // null, and an index of Count or more throws.
            slotsView_[slot.index] = newSlot;

            PlayerPanelUISlot newPlayerPanelSlot = newSlot as PlayerPanelUISlot;
            // The key hint is the 1-based position in the enumeration, so the third slot shows
            // "3". It is skipped on mobile builds.
            if (newPlayerPanelSlot != null && !CompileConstants.MOBILE) newPlayerPanelSlot.bindKeyLabel.text = itemCounter.ToString();
        }

        contentsTable.Reposition();

        // Runs after all views exist, so every view shows its model's contents from the start.
        UpdateView();

        // Only player-panel controllers follow single-slot updates. Clear mirrors this check when
        // it detaches.
        if (slotType == PrefabNamesNGUI.UIPlayerPanelSlot)
        {
            slotManager_.OnUpdatePlayerPanelSlot += UpdatePlayerPanelSlot;
        }

        slotManager_.OnSlotsViewUpdated += UpdateView;

        inputManager_.ButtonPressed += OnButtonPressed;
    }

    //For craft controller
    public SlotController()
    {
        SingletonManager.Get <SlotManager>(out slotManager_);
        SingletonManager.Get <PrefabsManager>(out prefabsManager_);
        SingletonManager.Get <NGUIManager>(out nguiManager_);
        SingletonManager.Get <CraftManager>(out craftManager_);

        slotManager_.OnSlotsViewUpdated += UpdateView;
    }
    #endregion Constructors

    #region Public methods

    public void UpdateSelectedItemDescription(ushort artikul)
    {
        if (descriptionLabel_ == null)
        {
            return;
        }

        SlotLogic.UpdateDescriptionLabel(artikul, descriptionLabel_);
    }

    /// <summary>
    /// This adapter lets an event call the virtual UpdateView, so a subclass such as
    /// CraftController redraws its own slots.
    /// </summary>
    void UpdateView(object sender, System.EventArgs e)
    {
        UpdateView();
    }

    public virtual void UpdateView()
    {
        // Any drag and any backpack selection are cancelled before every redraw.
        InventoryUISlot.StopDrag();
        BackpackUISlot.ClearCurrentSelection();

        List <SlotModel> storageSlots = slotManager_.slots[storageType_];

        foreach (var slot in storageSlots)
        {
            InventoryUISlot slotView = slotsView_[slot.index];

            FillSlotView(slotView, slot);
        }
    }

    void UpdatePlayerPanelSlot(object sender, UpdatePlayerPanelSlotArgs e)
    {
        FillSlotView(e.Slot.index);
    }

    public void CheckCraftRecipe()
    {
        craftManager_.currentMediator.CheckForRecipe();
    }

    public void TakeCraftResult(SlotModel slotTo)
    {
        craftManager_.currentMediator.TakeCraftResult(slotTo);
    }

    /// <summary>
    /// There is no bounds check, so slotId must be a valid view index.
    /// </summary>
    public virtual SlotModel GetItem(int slotId)
    {
        return slotsView_[slotId].ObservedItem;
    }

    public void DropSlotToLoot(SlotModel slot, bool isCraftSlot)
    {
        slotManager_.DropSlotToLoot(slot, isCraftSlot);
    }
    public void SwapSlots(SlotModel slotFrom, SlotModel slotTo)
    {
        slotManager_.SwapSlotsContents(slotFrom, slotTo);
    }

    public void MoveSlot(SlotModel slotFrom, SlotModel slotTo, int count)
    {
        slotManager_.MoveSlotContents(slotFrom, slotTo, count);
    }

    public void SelectSlot(SlotModel slot)
    {
        currentSelectedSlotIndex = slot.index;
        slotManager_.SelectSlot(slot);
    }

    public void SelectSlotByIndex(int index)
    {
        // An index at or past the view count is ignored. With 8 slots, index 8 returns without
        // changing the selection.
        if( slotsView_.Length <= index )
        {
            return;
        }

        currentSelectedSlotIndex = index;
        slotManager_.SelectSlot(slotsView_[index].ObservedItem);
        PlayerPanelUISlot currentSlot = slotsView_[index] as PlayerPanelUISlot;

        if( currentSlot != null )
        {
            currentSlot.selectionToggle.value = true;
        }
    }

    public void FillSlotView(int slotIndex)
    {
        FillSlotView(slotsView_[slotIndex], slotsView_[slotIndex].ObservedItem);
    }
    #endregion Public methods

    #region Non-public methods

    /// <summary>
    /// Copies a model into a view: empty sprite, count label, item name and icon.
    /// </summary>
    protected void FillSlotView(InventoryUISlot slotView, SlotModel slot)
    {
        if (!slot.IsEmpty)
        {
            ArtikulsEntries artikul;

            // If the artikul is missing from ContentMap, the view is left as it was.
            if (ContentMap.Artikuls.TryGetValue(slot.artikul, out artikul))
            {
                slotView.emptySprite.enabled = false;

                // Counts show only for stackable items. Stack size 64 with count 5 shows "5", and
                // stack size 1 shows nothing.
                string count = artikul.stack_size > 1 ? slot.count.ToString() : string.Empty;

                slotView.label.text = count;
                slotView.itemName   = artikul.title;

                // The icon sprite is looked up by the artikul id written as text.
                nguiManager_.SetIconSprite(slotView.icon, artikul.id.ToString());

                slotView.icon.enabled = true;

                // When the manager's selected slot is redrawn on the player panel, the toggle is
                // set again and SelectSlot runs. That keeps currentSelectedSlotIndex in step with
                // the manager.
                if (slot == this.slotManager_.SelectedSlot)
                {
                    PlayerPanelUISlot currentSlot = slotView as PlayerPanelUISlot;
                    if (currentSlot != null)
                    {
                        currentSlot.selectionToggle.value = true;
                        SelectSlot(currentSlot.ObservedItem);
                    }
                }
            }
        }
        else
        {
            slotView.emptySprite.enabled = true;

            slotView.label.text   = string.Empty;
            slotView.icon.enabled = false;
        }
    }

    /// <summary>
    /// Any input button cancels an active drag and the backpack selection.
    /// </summary>
    void OnButtonPressed(object sender, InputEventArgs e)
    {
        InventoryUISlot.StopDrag();
        BackpackUISlot.ClearCurrentSelection();
    }
    #endregion Non-public methods
    #region OnDestroy
    public virtual void Clear()
    {
        InventoryUISlot.StopDrag();
        BackpackUISlot.ClearCurrentSelection();

        if (slotType == PrefabNamesNGUI.UIPlayerPanelSlot)
        {
            slotManager_.OnUpdatePlayerPanelSlot -= UpdatePlayerPanelSlot;
        }
        
        slotManager_.OnSlotsViewUpdated -= UpdateView;

        // Only the main constructor subscribed to the input buttons.
        if (inputManager_ != null)
        {
            inputManager_.ButtonPressed -= OnButtonPressed;
        }
        
        // After this, the views are gone, so UpdateView and FillSlotView must not run on this
        // controller.
        slotsView_ = null;
    }
    #endregion
}
