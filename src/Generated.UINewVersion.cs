/*
 * Builds the in-game HUD, the inventory window and the rating prompt as NGUI prefabs under the
 * shared UI root, with managers fetched from SingletonManager in each constructor. Each window
 * wires button clicks to private handlers, which either raise public events for an owner to act on
 * or send HTTP requests. HUDWindow also drives a one-second repeating timer that shows the round
 * countdown, and it mirrors the selected slot from the slot manager. Every subscription made in a
 * constructor is undone in Clear, so Clear must run before a window is dropped or handlers keep
 * firing on dead UI.
 */
using UnityEngine;

public class HUDWindow : TelnoFen.MagicCraft.GameWindow {
    private TelnoFen.MagicCraft.Managers.SlotManager slotManager_;
    private TelnoFen.Infrastructure.PrefabsManager prefabsManager_;
    private TelnoFen.Infrastructure.NGUIManager nguiManager_;
    private TelnoFen.Infrastructure.InputManager inputManager_;
    private TelnoFen.MagicCraft.Infrastructure.TimeManager timeManager_;
    private TelnoFen.Utils.UnityTimer timer_;
    private UIButton menuButton_;
    private InventoryButtonHierarchy inventoryButton_;
    private SlotController bottomPanelSlotsController;
    /// <summary>
    /// Chooses which of the two constructor branches ran, so Clear only unsubscribes from, and
    /// clears, the things that branch created.
    /// </summary>
    private bool isOtherPlayerIsland_;

    /// <summary>
    /// When observing another island, only a home button is added and no player panel, slot
    /// controller or inventory button exists. Otherwise the slot bar and inventory button are built
    /// and key and slot events are subscribed. Both cases get the menu button, debug panel, popup,
    /// target panel and countdown timer.
    /// </summary>
    public HUDWindow(bool isOtherPlayerIsland) : base(true, true) {
        this.isOtherPlayerIsland_ = isOtherPlayerIsland;
        SingletonManager.Get<TelnoFen.MagicCraft.Managers.SlotManager>(out this.slotManager_);
        SingletonManager.Get<TelnoFen.Infrastructure.PrefabsManager>(out this.prefabsManager_);
        SingletonManager.Get<TelnoFen.Infrastructure.NGUIManager>(out this.nguiManager_);
        SingletonManager.Get<TelnoFen.Infrastructure.InputManager>(out this.inputManager_);
        SingletonManager.Get<TelnoFen.MagicCraft.Infrastructure.TimeManager>(out this.timeManager_);
        this.prefabsManager_.Load(PrefabHolders.NGuiPrefabsHolder);
        if(this.isOtherPlayerIsland_) {
            // The top center label holds this notice only until the countdown timer starts and
            // overwrites it every second.
            this.nguiManager_.UiRoot.TopCenterLabel.text = string.Format(Localisations.Get("UI_Observing_Other_Player_Island"), TelnoFen.MagicCraft.DataStorage.otherPlayerName);
            UIButton goHomeButton = this.prefabsManager_.InstantiateNGUIIn<UIButton>(PrefabNamesNGUI.UIHomeButtonGreen, this.nguiManager_.UiRoot.BottomCenterContainer.gameObject);
            EventDelegate.Add(goHomeButton.onClick, HandleGoHomeClick);
            UILabel label = goHomeButton.GetComponentInChildren<UILabel>();
            label.text = Localisations.Get("UI_LeftSideMenu_Home");
        } else {
            this.BottomPlayerPanel = this.prefabsManager_.InstantiateNGUIIn<PlayerPanelHierarchy>(PrefabNamesNGUI.UIPlayerPanel, this.nguiManager_.UiRoot.PlayerPanelContainer.gameObject);
            this.BottomPlayerPanel.PlayerPanel.SetAnchor(this.nguiManager_.UiRoot.PlayerPanelContainer.transform);
            this.bottomPanelSlotsController = new SlotController('p', this.BottomPlayerPanel.Table, null, PrefabNamesNGUI.UIPlayerPanelSlot);
            // With no slot selected yet, the bar starts on the first slot, index 0.
            int activeSlotIndex = this.slotManager_.SelectedSlot == null ? 0 : this.slotManager_.SelectedSlot.index;
            this.bottomPanelSlotsController.SelectSlotByIndex(activeSlotIndex);
            this.inventoryButton_ = this.prefabsManager_.InstantiateNGUIIn<InventoryButtonHierarchy>(PrefabNamesNGUI.UIInventoryButton, this.nguiManager_.UiRoot.InventoryButtonContainer.gameObject);
            // Desktop builds show the E key on the inventory button. Mobile builds leave the label
            // as the prefab has it.
            if(!CompileConstants.MOBILE) this.inventoryButton_.bindKeyLabel.text = KeyCode.E.ToString();
            EventDelegate.Set(this.inventoryButton_.button.onClick, HandleInventoryClick);

            // These three subscriptions exist only in this branch, which is why Clear checks
            // isOtherPlayerIsland_ before removing them.
            this.slotManager_.ActiveSlotChanged += OnActiveSlotChanged;
            this.inputManager_.ButtonAlphaReleased += HandleInputManagerButtonPressed;
            this.inputManager_.MouseScroll += HandleScroll;
        }
        this.menuButton_ = this.prefabsManager_.InstantiateNGUIIn<UIButton>(PrefabNamesNGUI.UIMenuButton, this.nguiManager_.UiRoot.TopLeftContainer.gameObject);
        EventDelegate.Set(this.menuButton_.onClick, HandleMenuClick);
        TelnoFen.VoxelEngine.VoxelDebug voxelDebug;
        SingletonManager.Get(out voxelDebug);
        voxelDebug.debugHierarchy = this.prefabsManager_.InstantiateNGUIIn<DebugHierarchy>(PrefabNamesNGUI.UIDebugPanel, this.nguiManager_.UiRoot.BottomRightContainer.gameObject);
        this.nguiManager_.UIPopUp = this.prefabsManager_.InstantiateNGUIIn<UIPopupMessageBox>(PrefabNamesNGUI.UIPopUpMessageBox, this.nguiManager_.UiRoot.TopCenterContainer.gameObject);
        // The popup sits 150 units below the top center anchor, so it does not cover the countdown
        // label.
        this.nguiManager_.UIPopUp.transform.localPosition = new Vector3(0, -150f, 0);
        this.nguiManager_.targetHierarchy = this.prefabsManager_.InstantiateNGUIIn<TargetHierarchy>(PrefabNamesNGUI.UITarget, this.nguiManager_.UiRoot.TopRightContainer.gameObject);
        this.nguiManager_.targetHierarchy.goToIslandLabel.text = Localisations.Get("UI_Visit_Other_Player_Island");
        // The O hotkey and its hint in the label are added on desktop only. On mobile the player
        // goes through the target panel.
        if(!CompileConstants.MOBILE) {
            this.inputManager_.AddHotkey(KeyCode.O, this.nguiManager_.GoToOtherPlayerIsland);
            this.nguiManager_.targetHierarchy.goToIslandLabel.text += " (" + (KeyCode.O) + ")";
        }
        // The target panel is created here, then cleared right away, so no target shows until one
        // is set.
        this.nguiManager_.RemoveTarget();
        this.timeManager_.OnEndTimeReceived += HandleEndTimeReceived;
        // The timer fires every second and repeats. It does not run until TryStartTimer finds a
        // known end time.
        this.timer_ = new TelnoFen.Utils.UnityTimer(1f, false);
        this.timer_.repeat = true;
        this.timer_.Completeted += HandleTimer;
        // If the end time is already known it starts now. If not, HandleEndTimeReceived starts it
        // when the time arrives.
        TryStartTimer();
    }

    public event System.EventHandler<System.EventArgs> MenuButtonClicked;
    public event System.EventHandler<System.EventArgs> InventoryButtonClicked;
    public event System.EventHandler<System.EventArgs> HomeButtonClicked;
    public PlayerPanelHierarchy BottomPlayerPanel {
        get;
        private set;
    }

    /// <summary>
    /// These three click handlers only forward the click as an event. The owner of the window
    /// decides what the menu, inventory and home buttons do.
    /// </summary>
    private void HandleMenuClick() {
        if(this.MenuButtonClicked != null) {
            this.MenuButtonClicked(this, new System.EventArgs());
        }
    }

    private void HandleInventoryClick() {
        if(this.InventoryButtonClicked != null) {
            this.InventoryButtonClicked(this, new System.EventArgs());
        }
    }

    private void HandleGoHomeClick() {
        if(this.HomeButtonClicked != null) {
            this.HomeButtonClicked(this, new System.EventArgs());
        }
    }

    private void HandleEndTimeReceived(object sender, System.EventArgs e) {
        TryStartTimer();
    }

    /// <summary>
    /// An EndTimestamp of 0 means no round end is known yet, so the countdown is not started.
    /// </summary>
    private void TryStartTimer() {
        if(this.timeManager_.EndTimestamp != 0) timer_.Start();
    }

    /// <summary>
    /// Runs once a second and rewrites the countdown text from the time manager's current and end
    /// timestamps.
    /// </summary>
    private void HandleTimer() {
        this.nguiManager_.UiRoot.TopCenterLabel.text = TelnoFen.Utils.TimeUtils.GetTimeLeft(timeManager_.CurrentTimestamp, timeManager_.EndTimestamp);
        var secondsLeft = TelnoFen.Utils.TimeUtils.GetSecondsLeft(timeManager_.CurrentTimestamp, timeManager_.EndTimestamp);
        // In the final stretch, at or below pvpStopThreshold seconds, the label turns red and the
        // scale tween restarts on every tick, so it pulses once a second. Above the threshold the
        // label stays white.
        if(secondsLeft <= TelnoFen.MagicCraft.DataStorage.pvpStopThreshold) {
            this.nguiManager_.UiRoot.TopCenterLabel.color = Color.red;
            this.nguiManager_.UiRoot.TopCenterTweenScale.ResetToBeginning();
            this.nguiManager_.UiRoot.TopCenterTweenScale.PlayForward();
        } else {
            this.nguiManager_.UiRoot.TopCenterLabel.color = Color.white;
        }
    }

    /// <summary>
    /// The event's message text is shown as the description of the newly active slot, and its fade
    /// or scale tween replays from the start.
    /// </summary>
    private void OnActiveSlotChanged(object sender, TelnoFen.Infrastructure.MessageEventArguments e) {
        this.BottomPlayerPanel.DescriptionLabel.text = e.Message;
        this.BottomPlayerPanel.DescriptionTween.ResetToBeginning();
        this.BottomPlayerPanel.DescriptionTween.PlayForward();
    }

    /// <summary>
    /// Moves the slot selection one step per scroll event, in the direction of the scroll delta's
    /// sign, and wraps at both ends.
    /// </summary>
    private void HandleScroll(object sender, TelnoFen.Infrastructure.InputEventArgs e) {
        int newSlotIndex = this.bottomPanelSlotsController.currentSelectedSlotIndex;
        newSlotIndex += e.scrollDelta > 0 ? 1 : -1;
        // Stepping down from index 0 gives -1, which is set to the last slot, 7 when slotCount is
        // 8. Stepping up from 7 gives 8, and 8 % 8 wraps to 0.
        if(newSlotIndex < 0) newSlotIndex = this.bottomPanelSlotsController.slotCount - 1;
        newSlotIndex %= this.bottomPanelSlotsController.slotCount;
        this.bottomPanelSlotsController.SelectSlotByIndex(newSlotIndex);
    }

    /// <summary>
    /// The number keys count from 1 and slot indices from 0, so the key 1 selects index 0 and the
    /// key 3 selects index 2.
    /// </summary>
    private void HandleInputManagerButtonPressed(object sender, TelnoFen.Infrastructure.InputEventArgs e) {
        if(e.alpha != null) {
            var newIndex = e.alpha.Value - 1;
            this.bottomPanelSlotsController.SelectSlotByIndex(newIndex);
        }
    }

    /// <summary>
    /// Mirrors the constructor's subscriptions. Stopping the timer and unhooking HandleTimer keeps
    /// it from writing to the label after the HUD is gone.
    /// </summary>
    public override void Clear() {
        if(this.isOtherPlayerIsland_ == false) {
            this.slotManager_.ActiveSlotChanged -= OnActiveSlotChanged;
            this.inputManager_.ButtonAlphaReleased -= HandleInputManagerButtonPressed;
            this.inputManager_.MouseScroll -= HandleScroll;
            this.bottomPanelSlotsController.Clear();
        }
        this.timeManager_.OnEndTimeReceived -= HandleEndTimeReceived;
        this.timer_.Completeted -= HandleTimer;
        this.timer_.Stop();
    }
}
/// <summary>
/// Holds a backpack tab and a second tab behind two toggle buttons, shown through a
/// SubwindowManager keyed by id.
/// </summary>
public class InventoryWindow : TelnoFen.MagicCraft.GameWindow {
    private TelnoFen.Infrastructure.PrefabsManager prefabsManager_;
    private TelnoFen.Infrastructure.NGUIManager nguiManager_;
    private TelnoFen.MagicCraft.Managers.CraftManager craftManager_;

    private InventoryWindowHierarchy windowHierarchy_;

    private SubwindowManager subwindowManager_;
    private BackpackSubwindow backpackSubwindow_;
    private CraftSubwindow craftSubwindow_;
    private NotAvailableSubwindow notAvailableSubwindow_;
    /// <summary>
    /// On a private island tab 1 is the crafting subwindow. On other islands tab 1 is a notice that
    /// crafting is not available.
    /// </summary>
    private bool isPrivateIsland_;

    public InventoryWindow(bool isPrivateIsland) : base(true, true) {
        this.isPrivateIsland_ = isPrivateIsland;
        // RateMeWindow sets the same exclusiveGroup value, 1.
        this.exclusiveGroup = 1;
        SingletonManager.Get<TelnoFen.Infrastructure.PrefabsManager>(out this.prefabsManager_);
        SingletonManager.Get<TelnoFen.Infrastructure.NGUIManager>(out this.nguiManager_);
        SingletonManager.Get<TelnoFen.MagicCraft.Managers.CraftManager>(out this.craftManager_);
        this.subwindowManager_ = new SubwindowManager();
        this.prefabsManager_.Load(PrefabHolders.NGuiPrefabsHolder);

        this.windowHierarchy_ = prefabsManager_.InstantiateNGUIIn<InventoryWindowHierarchy>(PrefabNamesNGUI.UIInventoryWindow, this.nguiManager_.UiRoot.gameObject);
        backpackSubwindow_ = new BackpackSubwindow();
        TelnoFen.MagicCraft.GameWindow.SetParent(backpackSubwindow_.windowHierarchy.transform, this.windowHierarchy_.transform);
        // Tab ids are 0 for the backpack and 1 for the second tab. HandleViewChanged indexes
        // windowHierarchy_.toggles by the current id, so the toggle order must match these ids.
        subwindowManager_.Add(0, backpackSubwindow_);
        SetContent(windowHierarchy_.transform, false, true);
        if(isPrivateIsland) {
            craftSubwindow_ = new CraftSubwindow(true);
            craftSubwindow_.OnRecipeLibraryButtonClicked += HandleRecipeLibraryClick;
            TelnoFen.MagicCraft.GameWindow.SetParent(craftSubwindow_.windowHierarchy.transform, this.windowHierarchy_.transform);
            subwindowManager_.Add(1, craftSubwindow_);
        }
        else {
            notAvailableSubwindow_ = new NotAvailableSubwindow();
            TelnoFen.MagicCraft.GameWindow.SetParent(notAvailableSubwindow_.windowHierarchy.transform, this.windowHierarchy_.transform);
            subwindowManager_.Add(1, notAvailableSubwindow_);
        }

        // EventDelegate.Set replaces any handlers the prefab already has on the button, so each
        // tab button only switches subwindows.
        EventDelegate.Set(windowHierarchy_.backpackButton.onClick, () => {
            this.ShowSubwindow(0);
        });
        EventDelegate.Set(windowHierarchy_.craftButton.onClick, () => {
            this.ShowSubwindow(1);
        });
        this.ViewChanged += HandleViewChanged;
    }

    public event System.EventHandler<System.EventArgs> OnRecipeLibraryClicked;

    private void ShowSubwindow(int id) {
        this.subwindowManager_.ShowSubwindow(id);
    }

    /// <summary>
    /// Passes the crafting subwindow's recipe library click on to this window's listeners, with the
    /// same event arguments.
    /// </summary>
    private void HandleRecipeLibraryClick(object sender, System.EventArgs e) {
        if(this.OnRecipeLibraryClicked != null) {
            this.OnRecipeLibraryClicked(this, e);
        }
    }

    /// <summary>
    /// On every show, the craft manager is switched to "backpack_mediator", the toggle of the last
    /// open tab is turned on, and that tab is shown again. On hide, every subwindow is hidden.
    /// </summary>
    private void HandleViewChanged(object sender, TelnoFen.Infrastructure.BoolEventArguments e) {
        if(this.Visible == true) {
            this.craftManager_.SelectMediator("backpack_mediator");
            this.windowHierarchy_.toggles[this.subwindowManager_.CurrentSubwindowId].value = true;
            this.subwindowManager_.ShowCurrentSubwindow();
        } else {
            this.subwindowManager_.HideAllSubwindows();
        }
    }

    /// <summary>
    /// craftSubwindow_ only exists on a private island, so unhooking and clearing it is guarded by
    /// the same flag the constructor used.
    /// </summary>
    public override void Clear() {
        this.backpackSubwindow_.Clear();
        if(this.isPrivateIsland_) {
            this.craftSubwindow_.OnRecipeLibraryButtonClicked -= HandleRecipeLibraryClick;
            this.craftSubwindow_.Clear();
        }
    }
}
/// <summary>
/// Shows a localized notice saying crafting is not available. Its hierarchy's game object is the
/// container that the subwindow manager shows and hides.
/// </summary>
public class NotAvailableSubwindow : TelnoFen.MagicCraft.GameSubwindow {
    private TelnoFen.Infrastructure.NGUIManager nguiManager_;
    private TelnoFen.Infrastructure.PrefabsManager prefabsManager_;
    public NotAvailableSubwindowHierarchy windowHierarchy;

    public NotAvailableSubwindow() {
        SingletonManager.Get<TelnoFen.Infrastructure.NGUIManager>(out this.nguiManager_);
        SingletonManager.Get<TelnoFen.Infrastructure.PrefabsManager>(out this.prefabsManager_);
        this.prefabsManager_.Load(PrefabHolders.NGuiPrefabsHolder);
        this.windowHierarchy = this.prefabsManager_.InstantiateNGUIIn<NotAvailableSubwindowHierarchy>(PrefabNamesNGUI.UINotAvailableSubwindow, this.nguiManager_.UiRoot.gameObject);
        this.container = this.windowHierarchy.gameObject;
        this.windowHierarchy.message.text = Localisations.Get("UI_Craft_Not_Available");

    }
}
/// <summary>
/// Lets the player pick one to five stars and send a rating with a comment, rate the app outside
/// the game, or refuse. Each choice sends its own request and closes the window.
/// </summary>
public class RateMeWindow : TelnoFen.MagicCraft.GameWindow {
    private TelnoFen.Infrastructure.NGUIManager nguiManager_;
    private TelnoFen.Infrastructure.PrefabsManager prefabsManager_;
    private WindowsManager windowsManager_;
    private TelnoFen.MagicCraft.HttpService httpService_;
    private TelnoFen.MagicCraft.Managers.SlotManager slotManager_;
    private TelnoFen.Infrastructure.NGUIManager NGUIManager_;

    /// <summary>
    /// Holds the star rating from 1 to 5, or 0 while no star has been picked.
    /// </summary>
    private int rate_;
    /// <summary>
    /// Cleared only by ActionRefuse, so every path except refusing shows the thanks popup on close.
    /// </summary>
    private bool showThanks = true;

    public RateMeWindow() : base(true, false) {
        this.exclusiveGroup = 1;
        SingletonManager.Get<TelnoFen.Infrastructure.NGUIManager>(out this.nguiManager_);
        SingletonManager.Get<TelnoFen.Infrastructure.PrefabsManager>(out this.prefabsManager_);
        SingletonManager.Get<WindowsManager>(out this.windowsManager_);
        SingletonManager.Get<TelnoFen.MagicCraft.HttpService>(out this.httpService_);
        SingletonManager.Get<TelnoFen.Infrastructure.NGUIManager>(out this.NGUIManager_);
        // The slot manager may not exist yet when this window is built. HandleResponseRate tries
        // again to fetch it if it is still null.
        TryGetSlotSingleton();

        this.rateMeWindowHierarchy = this.prefabsManager_.InstantiateNGUIIn<RateMeWindowHierarchy>(PrefabNamesNGUI.UIRateMeWindow, this.nguiManager_.UiRoot.gameObject);

        SetContent(rateMeWindowHierarchy.transform, true, true);
        // SendExternal is a delegate list on the hierarchy, not a button, so the hierarchy decides
        // when the external rating runs.
        EventDelegate.Set(rateMeWindowHierarchy.SendExternal, ActionGoToGooglePlay);
        EventDelegate.Set(rateMeWindowHierarchy.ButtonSend.onClick, ActionSendMessage);
        EventDelegate.Set(rateMeWindowHierarchy.MessageInput.onChange, rateMeWindowHierarchy.ActionUpdateButtonEnable);
        EventDelegate.Set(rateMeWindowHierarchy.ButtonRefuse.onClick, ActionRefuse);
        // Each star passes its zero-based index. EnterRate turns that into the 1 to 5 rating.
        EventDelegate.Set(rateMeWindowHierarchy.Stars[0].onClick, () => { this.EnterRate(0); });
        EventDelegate.Set(rateMeWindowHierarchy.Stars[1].onClick, () => { this.EnterRate(1); });
        EventDelegate.Set(rateMeWindowHierarchy.Stars[2].onClick, () => { this.EnterRate(2); });
        EventDelegate.Set(rateMeWindowHierarchy.Stars[3].onClick, () => { this.EnterRate(3); });
        EventDelegate.Set(rateMeWindowHierarchy.Stars[4].onClick, () => { this.EnterRate(4); });
        this.showThanks = true;
    }

    public event System.EventHandler<System.EventArgs> CloseWindow;
    public RateMeWindowHierarchy rateMeWindowHierarchy {
        get;
        private set;
    }

    private void LocalizedMessage(string key, Color color) {
        NGUIManager_.SetPopUpMessage(Localisations.Get(key), color);
    }

    /// <summary>
    /// ToggleWindow is called while the window is open, so it closes the window.
    /// </summary>
    private void CloseThisWindow() {
        if(this.showThanks) {
            this.LocalizedMessage("UI_RateWindow_Thanks", Color.yellow);
        }
        this.windowsManager_.ToggleWindow(this);
    }

    /// <summary>
    /// Once a star is picked, the refuse button is disabled, which leaves only the send paths.
    /// </summary>
    public void EnterRate(int rate) {
        this.rateMeWindowHierarchy.UpdateStars(rate);
        this.rateMeWindowHierarchy.ButtonRefuse.isEnabled = false;

        // A click on the third star gives index 2, so rate_ is 3.
        rate_ = rate + 1;

    }

    /// <summary>
    /// The rating URL from the client settings is opened on mobile builds only. On every platform
    /// the external rating request is still sent to the server.
    /// </summary>
    public void ActionGoToGooglePlay() {
        if(CompileConstants.MOBILE)
            Application.OpenURL(TelnoFen.MagicCraft.Content.ContentMap.ClientSettings.RateURL);
        var request = this.httpService_.BuildRequest("app_rating_external");
        var command = this.httpService_.Send(request);
        // The response may carry changed slots, and HandleResponseRate applies them after the
        // window has already closed.
        command.Completed += HandleResponseRate;
        this.CloseThisWindow();
    }

    public void ActionSendMessage() {
        var request = this.httpService_.BuildRequest("app_rating_internal");
        // If no star was picked, rate_ is still 0, and 0 is sent as the rating.
        request.Add("rating", this.rate_);
        request.Add("comment", this.rateMeWindowHierarchy.rate_text);
        var command = this.httpService_.Send(request);
        command.Completed += HandleResponseRate;
        this.CloseThisWindow();
    }

    public void ActionRefuse() {
        var request = this.httpService_.BuildRequest("app_rating_refusal");
        var command = this.httpService_.Send(request);
        command.Completed += HandleResponseRefuse;
        // The stars are disabled before closing, so no rating can be entered after a refusal.
        for(int i = 0; i < this.rateMeWindowHierarchy.Stars.Length; i++)
            this.rateMeWindowHierarchy.Stars[i].isEnabled = false;
        this.showThanks = false;
        this.CloseThisWindow();
    }

    /// <summary>
    /// Reads the "changed_slots" AMF array from the response and writes it into the slot manager's
    /// slots, then refreshes the slot view. The sender must be the HttpCommandTask that completed.
    /// </summary>
    private void HandleResponseRate(object sender, System.EventArgs e) {
        if(this.slotManager_ == null) TryGetSlotSingleton();
        var command = (TelnoFen.MagicCraft.HttpCommandTask)sender;
        var slots = (Interlace.Amf.AmfArray)command.responseAmf.Properties["changed_slots"];
        TelnoFen.MagicCraft.Logic.SlotLogic.FillPlayerSlots(slots, this.slotManager_.slots);
        this.slotManager_.UpdateSlotsView();
    }

    private void HandleResponseRefuse(object sender, System.EventArgs e) {
    }

    /// <summary>
    /// Any exception from the lookup is swallowed and leaves slotManager_ null, so the constructor
    /// cannot fail when the slot manager is not yet registered.
    /// </summary>
    private void TryGetSlotSingleton() {
        try {
            SingletonManager.Get(out this.slotManager_);
        } catch {
        }
    }
}
