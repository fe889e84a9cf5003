/*
 * These xUnit tests check the game's UI singletons using a host that boots resources, steps frames
 * and simulates keys and the mouse. Most tests call Start to rebuild the singleton set for a
 * chosen game state. They then act through manager APIs, or by sending OnClick to buttons. They
 * assert on the NGUI hierarchy under the UI root, on counters raised by event handlers, and on
 * visibility. Time-dependent behaviour (input, popups, timers, the size fitter) only advances when
 * Host.Frames or Host.Frame is called.
 */
using System;
using System.IO;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.GameStates;
using TelnoFen.Server.Input;
using TelnoFen.Utils;
using UnityEngine;
using Xunit;
using static TestFrames;

public class WindowTests
{
    /// <summary>
    /// A minimal GameWindow with list content, used to check the exclusive-group rules of
    /// WindowsManager.
    /// </summary>
    class ListWindow : GameWindow
    {
        public ListWindow(int group) : base(true, true)
        {
            // In the exclusive-group test, two windows with group 1 replace each other, while a
            // group 0 window stays open beside them.
            exclusiveGroup = group;
            var list = SingletonManager.Get<PrefabsManager>().InstantiateNGUIIn<UIWindowWithListHierarchy>(PrefabNamesNGUI.UIWindowWithList, SingletonManager.Get<NGUIManager>().UiRoot.gameObject);
            SetContent(list.transform, true);
        }

        /// <summary>
        /// Exposes the protected hierarchy so tests can inspect the frame's active state and click
        /// its close button.
        /// </summary>
        public BasicWindowHierarchy Frame => hierarchy;
    }

    /// <summary>
    /// Dispose runs before Init so that singletons and handlers from an earlier test are dropped.
    /// Every manager is added before InitiatePhase(Init) runs. The GameState type decides, for
    /// example, whether ToggleInGameMenu builds anything.
    /// </summary>
    static UIRootHierarchy Start(GameStateType state)
    {
        Host.Boot(Path.Combine(AppContext.BaseDirectory, "Resources"), Path.Combine(Path.GetTempPath(), "ui-window-tests"));
        Localisations.Init();
        SingletonManager.Dispose();
        SingletonManager.Init("test");
        AddEvents();
        SingletonManager.Add<NGUIManager>(false);
        SingletonManager.Add<LoadingScreenManager>(false);
        SingletonManager.Add<DialogueManager>(false);
        SingletonManager.Add<CameraManager>(false);
        SingletonManager.Add<PrefabsManager>(false);
        SingletonManager.Add<CursorManager>(false);
        SingletonManager.Add<InputManager>(false);
        SingletonManager.Add<WindowsManager>(false);
        SingletonManager.Add(new GameState { type = state }, false);
        SingletonManager.InitiatePhase(TelnoFen.Infrastructure.SingletonManagerCore.SingletonPhase.Init);
        return SingletonManager.Get<NGUIManager>().UiRoot;
    }

    /// <summary>
    /// SendMessage invokes the component's OnClick handler directly, with no pointer or raycast
    /// involved.
    /// </summary>
    static void Click(Component button) => button.SendMessage("OnClick");

    [Fact]
    public void LoadingScreenDialog_ShowsText_OkRunsHandler_CancelAndBareOkClose()
    {
        var root = Start(GameStateType.MainMenu);
        int ok = 0, closed = 0;
        SingletonManager.Get<WindowsManager>().AllWindowsClosed += () => closed++;
        var loading = SingletonManager.Get<LoadingScreenManager>();

        // When a cancel button is present, OK runs the handler but leaves the dialog open, and
        // only cancel closes it. The OK button's right anchor is 200 here but 420 when it is
        // alone.
        loading.ShowDialogueMessage("Log out?", () => ok++, "yes", "no");
        var dialog = root.GetComponentInChildren<UIDialogWindowHierarchy>();
        Assert.Equal("Log out?", dialog.message.text);
        Assert.Equal("no", dialog.cancelButtonMessage.text);
        Assert.True(dialog.cancelButton.gameObject.activeInHierarchy);
        Assert.Equal(200, dialog.okButton.GetComponent<UIWidget>().rightAnchor.absolute);
        Click(dialog.okButton);
        Assert.Equal(1, ok);
        Assert.True(dialog.gameObject.activeInHierarchy);
        Click(dialog.cancelButton);
        Assert.False(dialog.gameObject.activeInHierarchy);
        Assert.Equal(1, closed);

        // The second message reuses the same dialog instance, hides cancel, and uses a null
        // handler, so OK just closes it and ok stays 1.
        loading.ShowMessage("Saved", null, "ok");
        Assert.Same(dialog, root.GetComponentInChildren<UIDialogWindowHierarchy>());
        Assert.False(dialog.cancelButton.gameObject.activeInHierarchy);
        Assert.Equal(420, dialog.okButton.GetComponent<UIWidget>().rightAnchor.absolute);
        Click(dialog.okButton);
        Assert.False(dialog.gameObject.activeInHierarchy);
        Assert.Equal(2, closed);
        Assert.Equal(1, ok);
    }

    [Fact]
    public void DialogueManager_InfoCodeGetsOk_OtherCodeGetsRestart()
    {
        var root = Start(GameStateType.MainMenu);
        var dialogues = SingletonManager.Get<DialogueManager>();

        // For the DownloadFile code, the passed text is ignored and the label shows the error key
        // with an "ok" button. Any other code shows the passed text with a restart button.
        dialogues.HandleError((int)ErrorCode.DownloadFile, "ignored");
        var dialog = root.GetComponentInChildren<UIDialogWindowHierarchy>();
        Assert.Equal("Error_DownloadFile", dialog.message.text);
        Assert.Equal("ok", dialog.okButtonMessage.text);
        Click(dialog.okButton);
        Assert.False(dialog.gameObject.activeInHierarchy);

        // The dialog closed above is reactivated rather than recreated.
        dialogues.HandleError(99999, "server down");
        Assert.True(dialog.gameObject.activeInHierarchy);
        Assert.Equal("server down", dialog.message.text);
        Assert.Equal("UI_RestartButton", dialog.okButtonMessage.text);
    }

    [Fact]
    public void WindowsManager_ExclusiveGroup_CursorAndAllWindowsClosed()
    {
        var root = Start(GameStateType.PrivateIsland);
        var windows = SingletonManager.Get<WindowsManager>();
        var cursor = SingletonManager.Get<CursorManager>();
        int closed = 0;
        windows.AllWindowsClosed += () => closed++;
        // The cursor is hidden first, so its later visibility proves that opening windows shows
        // it.
        cursor.SetVisiblePlease(this, false);
        var a = new ListWindow(1);
        var b = new ListWindow(1);
        var c = new ListWindow(0);
        bool? aSeen = null;
        // Captures Visible at the moment ViewChanged fires, to check that the event is raised
        // after the state changes.
        a.ViewChanged += (s, e) => aSeen = a.Visible;
        Assert.False(a.Frame.gameObject.activeSelf);

        windows.ToggleWindow(a);
        windows.ToggleWindow(c);
        Assert.True(a.Visible && aSeen == true && a.Frame.gameObject.activeInHierarchy);
        Assert.True(cursor.Visible);
        // b shares group 1 with a, so opening it hides a and deactivates its frame, while c in
        // group 0 is untouched.
        windows.ToggleWindow(b);
        Assert.False(a.Visible);
        Assert.False(aSeen.Value);
        Assert.False(a.Frame.gameObject.activeSelf);
        Assert.True(b.Visible && c.Visible);

        // Closing b still leaves c open, so AllWindowsClosed must not fire yet. Closing c
        // afterwards fires it once and hides the cursor again.
        Click(b.Frame.closeButton);
        Assert.False(b.Visible);
        Assert.Equal(0, closed);
        Assert.True(cursor.Visible);
        windows.ToggleWindow(c);
        Assert.Equal(1, closed);
        Assert.False(cursor.Visible);
    }

    [Fact]
    public void ToggleInGameMenu_BuildsTheMenuOnlyInMenuStates()
    {
        // In LoadSession the toggle is a no-op. Passing true includes inactive objects, so this
        // proves no menu was built at all.
        var root = Start(GameStateType.LoadSession);
        SingletonManager.Get<WindowsManager>().ToggleInGameMenu();
        Assert.Null(root.GetComponentInChildren<UIWindowWithListHierarchy>(true));

        // Calling Start again rebuilds the singletons, so a new root and WindowsManager are
        // fetched.
        root = Start(GameStateType.MainMenu);
        var windows = SingletonManager.Get<WindowsManager>();
        int closed = 0;
        windows.AllWindowsClosed += () => closed++;
        windows.ToggleInGameMenu();
        Assert.NotNull(root.GetComponentInChildren<UIWindowWithListHierarchy>());
        // The second toggle leaves no active list window and fires AllWindowsClosed once.
        windows.ToggleInGameMenu();
        Assert.Null(root.GetComponentInChildren<UIWindowWithListHierarchy>());
        Assert.Equal(1, closed);
    }

    [Fact]
    public void InputManager_HotkeyOncePerPress_NumberKeys_ClickVersusHold()
    {
        Start(GameStateType.PrivateIsland);
        var input = SingletonManager.Get<InputManager>();
        int hotkey = 0, clicks = 0, holds = 0;
        var alphas = new System.Collections.Generic.List<int?>();
        input.AddHotkey(KeyCode.E, () => hotkey++);
        input.ButtonAlphaReleased += (s, e) => alphas.Add(e.alpha);
        input.PointerClicked += (s, e) => clicks++;
        input.PointerHoldStart += (s, e) => holds++;

        // Holding E across five frames counts as one hotkey press, and a separate PressKey adds a
        // second.
        Host.SetKey(KeyCode.E, true);
        Host.Frames(5);
        Host.SetKey(KeyCode.E, false);
        Host.PressKey(KeyCode.E);
        Host.Frames(3);
        Assert.Equal(2, hotkey);

        // Alpha3 reports 3 and Alpha0 reports 10, not 0.
        Host.PressKey(KeyCode.Alpha3);
        Host.Frames(3);
        Host.PressKey(KeyCode.Alpha0);
        Host.Frames(3);
        Assert.Equal(new int?[] { 3, 10 }, alphas);

        // A 5-frame press and a 60-frame press are expected to give two hold starts but only one
        // click.
        Host.SetMouseButton(0, true);
        Host.Frames(5);
        Host.SetMouseButton(0, false);
        Host.Frames(1);
        Host.SetMouseButton(0, true);
        Host.Frames(60);
        Host.SetMouseButton(0, false);
        Host.Frames(1);
        Assert.Equal(2, holds);
        Assert.Equal(1, clicks);
    }

    [Fact]
    public void PopUpMessage_ShowsInItsColour_ThenFades()
    {
        var root = Start(GameStateType.PrivateIsland);
        var ngui = SingletonManager.Get<NGUIManager>();
        // The popup box is created under TopCenterContainer and assigned before SetPopUpMessage is
        // called; its label starts hidden.
        ngui.UIPopUp = SingletonManager.Get<PrefabsManager>().InstantiateNGUIIn<UIPopupMessageBox>(PrefabNamesNGUI.UIPopUpMessageBox, root.TopCenterContainer.gameObject);
        Assert.False(ngui.UIPopUp.label.isVisible);

        ngui.SetPopUpMessage("UI_RateWindow_Thanks", Color.yellow);
        // After 60 frames the message is shown in the given colour, and after 240 more frames it
        // has faded out.
        Host.Frames(60);
        Assert.Equal("UI_RateWindow_Thanks", ngui.UIPopUp.label.text);
        Assert.Equal(Color.yellow, ngui.UIPopUp.label.color);
        Assert.True(ngui.UIPopUp.label.isVisible);
        Host.Frames(4 * 60);
        Assert.False(ngui.UIPopUp.label.isVisible);
    }

    [Fact]
    public void UnityTimer_RepeatsEachIntervalUntilStopped()
    {
        Start(GameStateType.PrivateIsland);
        int ticks = 0;
        // The interval is 1 second with repeat enabled. No ticks arrive during 90 frames before
        // Start, two arrive during 150 frames after it, and none arrive after Stop.
        var timer = new UnityTimer(1f) { repeat = true };
        timer.Completeted += () => ticks++;
        Host.Frames(90);
        Assert.Equal(0, ticks);
        timer.Start();
        Host.Frames(150);
        Assert.Equal(2, ticks);
        timer.Stop();
        Host.Frames(120);
        Assert.Equal(2, ticks);
    }

    [Fact]
    public void ContentSizeFitter_UnderAScaledRoot_FitsAndFollowsItsTarget()
    {
        // Only the host is booted here, because the fitter test needs no singletons.
        Host.Boot(Path.Combine(AppContext.BaseDirectory, "Resources"), Path.Combine(Path.GetTempPath(), "ui-window-tests"));
        var root = new GameObject("UI Root").transform;
        root.localScale = Vector3.one * 0.5f;
        var target = new GameObject("Label").AddComponent<UIWidget>();
        target.transform.SetParent(root, false);
        target.transform.localPosition = new Vector3(100, 40, 0);
        target.width = 50;
        target.height = 20;
        var fitter = new GameObject("Back").AddComponent<ContentSizeFitter>();
        fitter.transform.SetParent(root, false);
        fitter.target = target.transform;
        // The Rect is read as left 4, bottom 2, right 10, top 6. Size is 50+4+10 = 64 by 20+2+6 =
        // 28. Position is offset by half the difference: x 100+(10−4)/2 = 103 and y 40+(6−2)/2 =
        // 42. The root's 0.5 scale does not change these local values.
        fitter.padding = new Rect(4, 2, 10, 6);

        Host.Frames(2);
        Assert.Equal(new[] { 64, 28 }, new[] { fitter.GetComponent<UIWidget>().width, fitter.GetComponent<UIWidget>().height });
        Assert.Equal(new Vector3(103, 42, 0), fitter.transform.localPosition);
        // After one frame the fitter follows the target: −60+3 = −57 and 10+2 = 12.
        target.transform.localPosition = new Vector3(-60, 10, 0);
        Host.Frame();
        Assert.Equal(new Vector3(-57, 12, 0), fitter.transform.localPosition);
    }

    [Fact]
    public void EveryHolderLoads()
    {
        Start(GameStateType.PrivateIsland);
        var prefabs = SingletonManager.Get<PrefabsManager>();
        // Every PrefabHolders value is loaded, and the test passes only if none of the loads
        // throws.
        foreach (PrefabHolders holder in Enum.GetValues(typeof(PrefabHolders)))
        {
            prefabs.Load(holder);
        }
    }
}
