/*
 * Works in two requests. Start builds the list container once and asks for the servers, and
 * HandleServers makes one button for each entry of ServersInfo.realms and only then opens the
 * window, so the window appears only when the list could be read. A realm click calls ServerEnter,
 * and ReadServerEnter alone decides whether the window closes and reports completion. Each
 * completion handler unhooks itself from its task.
 */
using System;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Authorization;

/// <summary>
/// Asks for the server list and shows one button a realm; a click enters that realm, and once
/// its url is known the window closes and reports completion.
/// </summary>
public class SelectRealmWindow : AuthGameWindow
{
    private UIWindowWithListHierarchy list_;

    public override void Start()
    {
        if (list_ == null)
        {
            list_ = prefabsManager.InstantiateNGUIIn<UIWindowWithListHierarchy>(PrefabNamesNGUI.UIWindowWithList, conteiner);
            list_.background.gameObject.SetActive(false);
            SetContent(list_.transform, true);
        }

        HttpCommandTask task = sessionManager.GetServers();
        task.Completed += HandleServers;
    }

    private void HandleServers(object sender, EventArgs e)
    {
        HttpCommandTask task = (HttpCommandTask)sender;
        task.Completed -= HandleServers;
        // A failed request has already been shown through HttpService.UnhandledError.
        if (!task.success)
        {
            return;
        }
        // When the request succeeded but ReadServers rejects the answer, this window shows its own
        // message.
        if (!sessionManager.ReadServers(task))
        {
            SendErrorMessage("Unable to read the server list", true);
            return;
        }

        // Deactivating the buttons before Destroy keeps them out of Reposition during this frame.
        for (int i = list_.grid.transform.childCount - 1; i >= 0; i--)
        {
            list_.grid.transform.GetChild(i).gameObject.SetActive(false);
            UnityEngine.Object.Destroy(list_.grid.transform.GetChild(i).gameObject);
        }
        foreach (RealmData realm in sessionManager.ServersInfo.realms.Values)
        {
            // A copy for each pass of the loop, so each button's closure enters its own realm.
            RealmData selected = realm;
            UIButton button = prefabsManager.InstantiateNGUIInAndSetUIText<UIButton>(PrefabNamesNGUI.UIWideButtonGreen, list_.grid.gameObject, realm.name);
            EventDelegate.Set(button.onClick, () => Enter(selected));
        }
        list_.grid.Reposition();
        Open();
    }

    private void Enter(RealmData realm)
    {
        HttpCommandTask task = sessionManager.ServerEnter(realm);
        task.Completed += HandleServerEnter;
    }

    private void HandleServerEnter(object sender, EventArgs e)
    {
        HttpCommandTask task = (HttpCommandTask)sender;
        task.Completed -= HandleServerEnter;
        // task.success is not checked here; the task goes straight to ReadServerEnter, whose
        // result alone decides whether the window closes.
        if (sessionManager.ReadServerEnter(task))
        {
            Close();
            ReportCompleted();
        }
    }
}
