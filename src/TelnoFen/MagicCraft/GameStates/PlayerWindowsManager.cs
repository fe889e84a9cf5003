/*
 * Builds the in-game windows for the current game state and routes HUD buttons, building events,
 * island-object clicks, hotkeys and side-menu buttons to WindowsManager toggles. Which windows
 * exist depends on the GameState type, read once in the constructor. Another player's island gets
 * the HUD but no inventory, storage or recipe library. Any other state gets those three, plus
 * island selection when a PVPInstancesManager is registered and crafting on the private island.
 * The crosshair and the player controller follow the cursor and are switched on while it is
 * hidden. Clear undoes the constructor's subscriptions under the same conditions.
 */
namespace TelnoFen.MagicCraft.GameStates
{
    using TelnoFen.Infrastructure;
    using TelnoFen.MagicCraft.Content;
    using TelnoFen.MagicCraft.Infrastructure;
    using TelnoFen.MagicCraft.Managers;
    using TelnoFen.MagicCraft.Models;
    using TelnoFen.VoxelEngine;
    using System;
    using UnityEngine;

    using KeyCode = UnityEngine.KeyCode;

    public class PlayerWindowsManager : GameWindow
    {
        private TelnoFen.Infrastructure.PrefabsManager prefabsManager_;
        private BuildingsManager buildingsManager_;
        private TelnoFen.Infrastructure.CursorManager cursorManager_;
        private SlotManager slotManager_;
        private PVPInstancesManager pvpInstancesManager_;
        private ShapeEngine.ShapeManager shapeManager_;
        /// <summary>
        /// Both flags are fixed at construction and are never changed afterwards. When both are
        /// false, the state is neither the player's own island nor another player's, so inventory,
        /// storage and recipe library exist but the craft window does not.
        /// </summary>
        private bool isPrivateIsland_;
        private bool isOtherPlayerIsland_;

        private UIButton backPackToggleButton_, storageToggleButton_, craftToggleButton_;
        private InventoryWindow inventoryWindow_;
        private StorageWindow storageWindow_;
        private RecipeLibraryWindow recipeLibraryWindow_;
        private CraftWindow craftWindow_;
        private HUDWindow hudWindow_;
        private SelectIslandWindow selectIslandWindow_;
        private WindowsManager windowsManager_;
        private SideMenuManager sideMenuManager_;
        private TelnoFen.Infrastructure.NGUIManager nguiManager_;
        private Transform crossHair_;
        private MagicCraft.Actors.PlayerManager playerManager_;
        private TelnoFen.Infrastructure.InputManager inputManager_;
        private RateMeWindow rateMeWindow_;
        public LoadSaveVoxelBoxesWindow loadSaveVoxelBoxesWindow;

        /// <summary>
        /// Raised through HandlePopupButtonClick when the shared NGUI popup's button is clicked.
        /// </summary>
        public event EventHandler<EventArgs> MessagePopupButtonClicked;

        public PlayerWindowsManager() :
            base(true, true)
        {
            // The first eight managers are fetched with Get; the last three use TryGet and may
            // stay null. That is why HandleHomeClick, GoHome and ShowCrosshair check them before
            // use.
            SingletonManager.Get(out prefabsManager_);
            SingletonManager.Get(out sideMenuManager_);
            SingletonManager.Get(out buildingsManager_);
            SingletonManager.Get(out cursorManager_);
            SingletonManager.Get(out slotManager_);
            SingletonManager.Get(out windowsManager_);
            SingletonManager.Get(out nguiManager_);
            SingletonManager.Get(out shapeManager_);
            SingletonManager.TryGet(out pvpInstancesManager_);
            SingletonManager.TryGet(out playerManager_);
            SingletonManager.TryGet(out inputManager_);

            // Loaded before the crosshair below is instantiated through the same PrefabsManager.
            prefabsManager_.Load(PrefabHolders.NGuiPrefabsHolder);
            GameState gameState = SingletonManager.Get<GameState>();
            isPrivateIsland_ = gameState.type == GameStateType.PrivateIsland;
            isOtherPlayerIsland_ = gameState.type == GameStateType.OtherPlayerIsland;

            hudWindow_ = new HUDWindow(isOtherPlayerIsland_);
            // NGUI's EventDelegate.Set replaces the popup button's whole click list rather than
            // adding to it, so this handler becomes its only one.
            EventDelegate.Set(nguiManager_.UIPopUp.button.onClick, HandlePopupButtonClick);

            if (!isOtherPlayerIsland_)
            {
                inventoryWindow_ = new InventoryWindow(isPrivateIsland_);
                inventoryWindow_.OnRecipeLibraryClicked += HandleRecipeLibraryClick;
                storageWindow_ = new StorageWindow();
                recipeLibraryWindow_ = new RecipeLibraryWindow();

                // Island selection and shape clicks are wired only when a PVPInstancesManager is
                // registered, the same registration the TryGet above looked for.
                if (SingletonManager.Contains<PVPInstancesManager>())
                {
                    selectIslandWindow_ = new SelectIslandWindow();
                    shapeManager_.ShapeClicked += HandleShapeClicked;
                }

                // On the private island, buildings can open the craft and storage windows through
                // these events. OpenStorageWindow repeats the isPrivateIsland_ check for its other
                // callers.
                if (isPrivateIsland_)
                {
                    craftWindow_ = new CraftWindow();
                    craftWindow_.OnRecipeLibraryClicked += HandleRecipeLibraryClick;
                    buildingsManager_.OpenCraftWindow += HandleOpenCraftWindow;
                    buildingsManager_.OpenStorageWindow += HandleOpenStorageWindow;
                }
            }
            
            GenerateButtons();

            if (!CompileConstants.MOBILE)
            {
                // Mobile builds get no crosshair, so crossHair_ stays null there and ShowCrosshair
                // skips it.
                crossHair_ = prefabsManager_.InstantiateNGUIIn<Transform>(PrefabNamesNGUI.CrossHair, nguiManager_.UiRoot.gameObject);
            }

            // Matches the crosshair to the current cursor state before subscribing to later
            // changes. For example, a visible cursor hides the crosshair and asks the controller
            // to disable.
            ShowCrosshair(!cursorManager_.Visible);

            cursorManager_.VisibleChanged += OnCursorVisibleChanged;

            hudWindow_.InventoryButtonClicked += HandleInventoryClick;
            hudWindow_.MenuButtonClicked += HandleMenuClick;
            hudWindow_.HomeButtonClicked += HandleHomeClick;

            rateMeWindow_ = new RateMeWindow();

            loadSaveVoxelBoxesWindow = new LoadSaveVoxelBoxesWindow();
        }

        public void ShowRateWindow()
        {
            windowsManager_.ToggleWindow(rateMeWindow_);
        }

        public void ShowLoadSaveVoxelWindow()
        {
            windowsManager_.ToggleWindow(loadSaveVoxelBoxesWindow);
        }

        /// <summary>
        /// e.Value is the new cursor visibility, inverted so the crosshair shows only while the
        /// cursor is hidden.
        /// </summary>
        private void OnCursorVisibleChanged(object sender, TelnoFen.Infrastructure.BoolEventArguments e)
        {
            ShowCrosshair(!e.Value);
        }

        private void HandleOpenCraftWindow(object sender, EventArgs e)
        {
            windowsManager_.ToggleWindow(craftWindow_);
        }

        private void HandleOpenStorageWindow(object sender, EventArgs e)
        {
            OpenStorageWindow();
        }

        private void HandleMenuClick(object sender, EventArgs e)
        {
            windowsManager_.ToggleInGameMenu();
        }

        private void HandleHomeClick(object sender, EventArgs e)
        {
            if (pvpInstancesManager_ != null)
            {
                pvpInstancesManager_.GoHome();
            }
        }

        private void HandleInventoryClick(object sender, EventArgs e)
        {
            windowsManager_.ToggleWindow(inventoryWindow_);
        }

        private void HandleRecipeLibraryClick(object sender, EventArgs e)
        {
            windowsManager_.ToggleWindow(recipeLibraryWindow_);
        }

        /// <summary>
        /// Reads slotManager_.isAdmin as it stands when the constructor runs; SynchronisePlayerTask
        /// sets it from the server's flags. The E hotkey is added on every state except another
        /// player's island. Admins or editor builds get I, admins get P, and they also get H off
        /// the private island. Admins or creative mode get M and L.
        /// </summary>
        private void GenerateButtons()
        {                        
            if (!isOtherPlayerIsland_)
            {
                inputManager_.AddHotkey(KeyCode.E, () => windowsManager_.ToggleWindow(inventoryWindow_));
            }

            if (slotManager_.isAdmin || CompileConstants.EDITOR)
            {
                // VoxelDebug is fetched once here and captured by the lambda, which flips its
                // active flag on each press.
                VoxelDebug voxelDebug;
                SingletonManager.Get(out voxelDebug);

                sideMenuManager_.AddLeftButton(Localisations.Get("UI_LeftSideMenu_Debug"), KeyCode.I, () =>
                {
                    voxelDebug.active = !voxelDebug.active;
                });
            }

            if (slotManager_.isAdmin)
            {
                sideMenuManager_.AddLeftButton(Localisations.Get("UI_LeftSideMenu_PvP"), KeyCode.P, () => GoPvp(string.Empty, -1));

                if (!isPrivateIsland_)
                {
                    sideMenuManager_.AddLeftButton(Localisations.Get("UI_LeftSideMenu_Home"), KeyCode.H, GoHome);
                }
            }

            if (slotManager_.isAdmin || SingletonManager.Get<VoxelManager>().Settings.creativeMode)
            {
                sideMenuManager_.AddLeftButton(Localisations.Get("UI_LeftSideMenu_SaveMap"), KeyCode.M, () =>
                {
                    VoxelEngine.MapFile.VoxelMapFile.SaveCurrentMap();
                });

                sideMenuManager_.AddLeftButton(Localisations.Get("UI_LeftSideMenu_MaxDistance"), KeyCode.L, ToggleMaxDistance);
            }
        }

        /// <summary>
        /// VoxelEnviromentRuntime is looked up again on every press rather than held in a field.
        /// </summary>
        private void ToggleMaxDistance()
        {
            VoxelEnviromentRuntime voxelEnviromentRuntime;
            SingletonManager.Get(out voxelEnviromentRuntime);

            voxelEnviromentRuntime.ToggleMaxDistance();
        }

        private void GoHome()
        {
            if (pvpInstancesManager_ != null)
            {
                pvpInstancesManager_.GoHome();
            }
        }

        /// <summary>
        /// Reached from the admins' PvP button (every island, id -1) and from a click on an island
        /// object that targets a common island. Without the select island window (another player's
        /// island, or no PVPInstancesManager registered) it does nothing.
        /// </summary>
        private void GoPvp(string description, int id)
        {
            // Instances are requested only when the window exists and is hidden. A press while it
            // is shown sends no request before OpenSelectPVPWindow toggles it.
            if (selectIslandWindow_ != null && !selectIslandWindow_.Visible)
            {
                pvpInstancesManager_.GetPVPInstances(id, false);
            }

            OpenSelectPVPWindow(description, id);
        }

        /// <summary>
        /// An island object whose row has a target (a portal) opens the selection of that common
        /// island's copies, described by the island's own text.
        /// </summary>
        private void HandleShapeClicked(object sender, ShapeEngine.ShapeEventArgs e)
        {
            // The target comes from the private-island entry or the common-island entry; any other
            // shape gives 0 and is ignored. For example, a common-island shape with target_id 12
            // looks up CommonIslands[12].
            int target = e.Shape.IsPrivateIsland ? e.Shape.islandObjectEntry.target_id
                : e.Shape.IsCommonIsland ? e.Shape.commonIslandObjectEntry.target_id : 0;
            if (target != 0)
            {
                CommonIslandsEntries island;
                // When the id is missing, TryGetValue leaves island null. GoPvp then still
                // receives the id, with an empty description.
                ContentMap.CommonIslands.TryGetValue(target, out island);
                GoPvp(island != null ? island.description : string.Empty, target);
            }
        }

        /// <summary>
        /// Does nothing off the private island, even though storageWindow_ is also created on other
        /// states that are not another player's island.
        /// </summary>
        public void OpenStorageWindow()
        {
            if (isPrivateIsland_)
            {
                windowsManager_.ToggleWindow(storageWindow_);
            }
        }

        public void OpenSelectPVPWindow(string description, int id = -1)
        {
            if (selectIslandWindow_ != null)
            {
                // The island is set before the toggle so the window opens showing the new
                // description and id.
                selectIslandWindow_.SetIsland(description, id);

                windowsManager_.ToggleWindow(selectIslandWindow_);
            }
        }

        private void HandlePopupButtonClick()
        {
            if (MessagePopupButtonClicked != null)
            {
                MessagePopupButtonClicked.Invoke(this, new EventArgs());
            }
        }

        private void ShowCrosshair(bool show)
        {
            if (crossHair_ != null)
            {
                crossHair_.gameObject.SetActive(show);
            }

            if (playerManager_ != null)
            {
                // Passes this as the requester, alongside the value derived from cursor
                // visibility.
                playerManager_.PlayerController.SetEnabledPlease(this, show);
            }
        }

        /// <summary>
        /// Mirrors the constructor's conditions. The null check on selectIslandWindow_ stands in
        /// for the PVPInstancesManager registration check, because the window exists only when that
        /// registration was found.
        /// </summary>
        public override void Clear()
        {
            cursorManager_.VisibleChanged -= OnCursorVisibleChanged;
            hudWindow_.InventoryButtonClicked -= HandleInventoryClick;
            hudWindow_.MenuButtonClicked -= HandleMenuClick;
            hudWindow_.HomeButtonClicked -= HandleHomeClick;

            hudWindow_.Clear();

            if (!isOtherPlayerIsland_)
            {
                inventoryWindow_.OnRecipeLibraryClicked -= HandleRecipeLibraryClick;

                inventoryWindow_.Clear();
                storageWindow_.Clear();

                if (selectIslandWindow_ != null)
                {
                    selectIslandWindow_.Clear();
                    shapeManager_.ShapeClicked -= HandleShapeClicked;
                }

                if (isPrivateIsland_)
                {
                    buildingsManager_.OpenCraftWindow -= HandleOpenCraftWindow;
                    buildingsManager_.OpenStorageWindow -= HandleOpenStorageWindow;
                    craftWindow_.OnRecipeLibraryClicked -= HandleRecipeLibraryClick;

                    craftWindow_.Clear();
                }
            }
        }
    }
}
