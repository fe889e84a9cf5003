/*
 * Shows the backpack and storage side by side. Each is run by its own SlotController bound to its
 * table, and the two share one description label. Both views are refreshed once at construction
 * and again each time the window becomes visible, and Clear is forwarded to both controllers.
 */
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Infrastructure;

    public class StorageWindow : GameWindow
    {
        private PrefabsManager prefabsManager_;
        private NGUIManager nguiManager_;
        private SlotController backpackSlotController_;
        private SlotController storageSlotController_;
        private StorageWindowHierarchy windowHierarchy_;

        public StorageWindow() : base(true, true)
        {
            exclusiveGroup = 1;
            SingletonManager.Get(out prefabsManager_);
            SingletonManager.Get(out nguiManager_);
            // The NGUI prefab holder is loaded ahead of the instantiation calls below.
            prefabsManager_.Load(PrefabHolders.NGuiPrefabsHolder);

            windowHierarchy_ = prefabsManager_.InstantiateNGUIIn<StorageWindowHierarchy>(PrefabNamesNGUI.UIStorageWindow, nguiManager_.UiRoot.gameObject);
            SetContent(windowHierarchy_.transform, false);

            // The two controllers differ only in the character and the table; they share
            // DescriptionLabel and the slot prefab.
            backpackSlotController_ = new SlotController('b', windowHierarchy_.BackpackContentsTable, windowHierarchy_.DescriptionLabel, PrefabNamesNGUI.UIInventorySlot);
            storageSlotController_ = new SlotController('s', windowHierarchy_.StorageContentsTable, windowHierarchy_.DescriptionLabel, PrefabNamesNGUI.UIInventorySlot);

            windowHierarchy_.BackpackTitle.text = Localisations.Get("UI_LeftSideMenu_BackPack");
            windowHierarchy_.StorageTitle.text = Localisations.Get("UI_LeftSideMenu_Storage");

            UpdateView();

            ViewChanged += HandleViewChanged;
        }

        /// <summary>
        /// Refreshes only on becoming visible; hiding the window does nothing here.
        /// </summary>
        private void HandleViewChanged(object sender, BoolEventArguments e)
        {
            if (Visible)
            {
                UpdateView();
            }
        }

        private void UpdateView()
        {
            backpackSlotController_.UpdateView();
            storageSlotController_.UpdateView();
        }

        public override void Clear()
        {
            backpackSlotController_.Clear();
            storageSlotController_.Clear();
        }
    }
