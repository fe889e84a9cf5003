/*
 * Builds its list container once and rebuilds the character buttons on each Start from
 * sessionManager.realm.characters. When the realm has no characters, the window does not open; it
 * raises one of its two events instead, and both need a subscriber by then because they are raised
 * without a null check. A character button enters that character, and only a successful enter
 * connects the chat, closes the window and reports completion.
 */
using System;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Authorization;
using TelnoFen.MagicCraft.Network.Chat;

/// <summary>
/// Shows the player's characters on the entered realm and a button for a new one; a click enters
/// that character. With no character on the realm a guest gets one with a blank name at once and
/// anyone else is asked to create one.
/// </summary>
public class SelectCharacterWindow : AuthGameWindow
{
    private UIWindowWithListHierarchy list_;

    public event Action CreateNewCharacterAuto;
    public event Action CreateNewCharacterByUser;

    public override void Start()
    {
        if (list_ == null)
        {
            list_ = prefabsManager.InstantiateNGUIIn<UIWindowWithListHierarchy>(PrefabNamesNGUI.UIWindowWithList, conteiner);
            list_.background.gameObject.SetActive(false);
            SetContent(list_.transform, true);
        }

        if (sessionManager.realm.characters.Count == 0)
        {
            if (sessionManager.persistanceUserData.guestUser)
            {
                CreateNewCharacterAuto();
            }
            else
            {
                CreateNewCharacterByUser();
            }
            return;
        }

        // The old buttons are deactivated as well as destroyed, because Destroy takes effect only
        // at the end of the frame and Reposition would otherwise still lay them out.
        for (int i = list_.grid.transform.childCount - 1; i >= 0; i--)
        {
            list_.grid.transform.GetChild(i).gameObject.SetActive(false);
            UnityEngine.Object.Destroy(list_.grid.transform.GetChild(i).gameObject);
        }
        foreach (CharacterData character in sessionManager.realm.characters)
        {
            // A copy for each pass of the loop, so each button's closure enters its own character.
            CharacterData selected = character;
            // A character with a blank name, such as one made automatically for a guest, shows a
            // localised placeholder.
            string title = string.IsNullOrEmpty(character.name) ? Localisations.Get("UI_SelectCharacter_NoName") : character.name;
            UIButton button = prefabsManager.InstantiateNGUIInAndSetUIText<UIButton>(PrefabNamesNGUI.UIWideButtonGreen, list_.grid.gameObject, title);
            EventDelegate.Set(button.onClick, () => Enter(selected));
        }
        UIButton create = prefabsManager.InstantiateNGUIInAndSetUIText<UIButton>(PrefabNamesNGUI.UIWideButtonGreen, list_.grid.gameObject, Localisations.Get("UI_SelectCharacter_New"));
        EventDelegate.Set(create.onClick, CreateByUser);
        list_.grid.Reposition();
        Open();
    }

    private void CreateByUser()
    {
        // The list is closed before the event is raised, so the subscriber starts with the list
        // already closed.
        Close();
        CreateNewCharacterByUser();
    }

    private void Enter(CharacterData character)
    {
        HttpCommandTask task = sessionManager.PersEnter(character);
        task.Completed += HandlePersEnter;
    }

    private void HandlePersEnter(object sender, EventArgs e)
    {
        HttpCommandTask task = (HttpCommandTask)sender;
        // The handler unhooks itself from the finished task; if the enter fails, the list stays
        // open for another try.
        task.Completed -= HandlePersEnter;
        if (task.success)
        {
            ChatManager.TryConnect();
            Close();
            ReportCompleted();
        }
    }
}
