/*
 * Shows a modal message box built once from an NGUI prefab, with a single confirm button or with
 * confirm and cancel. Show and Hide both go through the window manager's toggle and check Visible
 * first, so a repeated call never flips the window back. ShowDialogueMessage runs ShowMessage and
 * then undoes its cancel-hiding and OK-button anchor.
 */
using TelnoFen.Infrastructure;

public class DialogWindow : TelnoFen.MagicCraft.GameWindow
{
    private UIDialogWindowHierarchy dialogHierarchy;
    private PrefabsManager prefabsManager_;
    
    public DialogWindow() : base(false, false)
    {
        SingletonManager.Get(out prefabsManager_);
        dialogHierarchy = prefabsManager_.InstantiateNGUI<UIDialogWindowHierarchy>(PrefabNamesNGUI.UIDialogWindow);
        SetContent(dialogHierarchy.transform);
        // Wired once here, so cancel always just hides the window, whatever handler the OK button
        // has.
        EventDelegate.Set(dialogHierarchy.cancelButton.onClick, Hide);

    }

    public void ShowDialogueMessage(EventDelegate.Callback okHandler, string message, string confirmation="ok", string cancel="cancel")
    {
        ShowMessage(okHandler, message, confirmation);
        // Overrides the 420 that ShowMessage has just set, so the OK button's right anchor differs
        // when the cancel button is shown.
        dialogHierarchy.okButton.GetComponent<UIWidget>().rightAnchor.absolute = 200;
        dialogHierarchy.cancelButton.gameObject.SetActive(true);
        dialogHierarchy.cancelButtonMessage.text = cancel;
    }

    public void ShowMessage(EventDelegate.Callback okHandler, string message, string confirmation="ok")
    {
        Show();
        dialogHierarchy.cancelButton.gameObject.SetActive(false);
        dialogHierarchy.message.text = message;
        dialogHierarchy.okButtonMessage.text = confirmation;
        dialogHierarchy.gameObject.SetActive(true);
        dialogHierarchy.okButton.GetComponent<UIWidget>().rightAnchor.absolute = 420;
        // With no handler, OK simply closes the window; a given handler replaces Hide, so the
        // window then stays open unless that handler hides it.
        if (okHandler == null)
        {
            okHandler = Hide;
        }
        // EventDelegate.Set replaces the button's earlier callbacks, so a handler from a previous
        // message never fires again.
        EventDelegate.Set(dialogHierarchy.okButton.onClick, okHandler);
    }

    private void Show()
    {
        if (!Visible)
        {
            Toggle();
        }
    }
    public void Hide()
    {
        if (Visible) {
            Toggle();
        }
    }

    private void Toggle()
    {
        WindowsManager windonwsManager;
        SingletonManager.Get(out windonwsManager);
        windonwsManager.ToggleWindow(this);
    }
}
