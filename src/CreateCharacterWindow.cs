/*
 * Runs character creation as a chain of session requests, and each request starts only after the
 * one before it succeeded. Start either creates at once in blank-name mode or builds the window on
 * first use, then resets the prompt and the input on every run. Submit checks the name and the
 * chosen skin toggle, then branches: SetNameAndSkin calls SetPersName and then SetSkin, and the
 * other modes create the character and enter it. Every path that succeeds ends in Finish, which
 * connects the chat, closes the window and reports completion.
 */
using System;
using System.Collections.Generic;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Authorization;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.Network.Chat;

/// <summary>
/// Creates a character on the entered realm and enters it, or names the current one. With a blank
/// name it runs without a window (pers_create, pers_enter); otherwise the player types a name and
/// picks one of the selectable skins, and set_skin (after set_name for SetNameAndSkin) follows.
/// </summary>
public class CreateCharacterWindow : AuthGameWindow
{
    public enum Mode
    {
        SetNameAndSkin,
        CreateCharaterWithBlankName,
        CreateNormalCharacter,
    }

    public Mode mode;

    private CreateCharacterWindowHierarchy window_;
    /// <summary>
    /// Maps each cloned toggle to its skin id; it is filled only when window_ is first built, so a
    /// later Start does not add the cells again.
    /// </summary>
    private Dictionary<UIToggle, int> skins_ = new Dictionary<UIToggle, int>();
    private string name_;
    private int skinId_;

    public override void Start()
    {
        // Blank-name mode never builds window_, so Submit cannot run in it, and skinId_ is never
        // read on this path.
        if (mode == Mode.CreateCharaterWithBlankName)
        {
            Create(string.Empty);
            return;
        }

        if (window_ == null)
        {
            window_ = prefabsManager.InstantiateNGUIIn<CreateCharacterWindowHierarchy>(PrefabNamesNGUI.UICreateCharacterWindow, conteiner);
            SetContent(window_.transform, true);
            window_.help.text = Localisations.UI_Auth_TypeYourNickname;
            window_.submitText.text = Localisations.Enter;
            EventDelegate.Set(window_.submit.onClick, Submit);
            EventDelegate.Set(window_.input.onSubmit, Submit);
            // The template cell stays hidden and only its clones are shown; AddSkin puts each
            // clone under the template's parent.
            window_.skinCell.gameObject.SetActive(false);
            foreach (SkinsEntries skin in ContentMap.Skins.Values)
            {
                if (skin.selectable != 0)
                {
                    AddSkin(skin);
                }
            }
        }

        window_.message.text = Localisations.Get(mode == Mode.SetNameAndSkin ? "UI_CreateCharacter_SetName" : "UI_CreateCharacter_Create");
        window_.input.value = string.Empty;
        Open();
    }

    private void AddSkin(SkinsEntries skin)
    {
        UIToggle cell = UnityEngine.Object.Instantiate(window_.skinCell.gameObject, window_.skinCell.transform.parent, false).GetComponent<UIToggle>();
        cell.name = skin.title;
        // A shared nonzero group makes the toggles one NGUI radio group, so at most one skin is
        // on; all start off, so the player has to pick one.
        cell.group = 1;
        cell.value = false;
        UILabel label = cell.GetComponentInChildren<UILabel>(true);
        (label != null ? label : cell.gameObject.AddComponent<UILabel>()).text = skin.title;
        cell.gameObject.SetActive(true);
        skins_.Add(cell, skin.id);
    }

    private void Submit()
    {
        name_ = window_.input.value.Trim();
        if (name_.Length == 0)
        {
            SendErrorMessage(Localisations.UI_Auth_TypeYourNickname, false);
            return;
        }

        // -1 means nothing is chosen; the id of a checked toggle replaces it.
        skinId_ = -1;
        foreach (KeyValuePair<UIToggle, int> skin in skins_)
        {
            if (skin.Key.value)
            {
                skinId_ = skin.Value;
            }
        }
        if (skinId_ < 0)
        {
            SingletonManager.Get<DialogueManager>().HandleError(TelnoFen.Server.Input.ErrorCode.SkinNotSelected);
            return;
        }

        if (mode == Mode.SetNameAndSkin)
        {
            sessionManager.SetPersName(name_).Completed += HandleDone(SetSkin);
        }
        else
        {
            Create(name_);
        }
    }

    private void Create(string name)
    {
        // name_ is stored again because blank-name mode gets here without going through Submit,
        // and HandlePersCreate reads name_.
        name_ = name;
        sessionManager.PersCreate(name).Completed += HandlePersCreate;
    }

    private void HandlePersCreate(object sender, EventArgs e)
    {
        HttpCommandTask task = (HttpCommandTask)sender;
        // A failed request, or an answer that ReadPres cannot turn into a character, ends the
        // chain and leaves the window as it is.
        CharacterData character = task.success ? sessionManager.ReadPres(task, name_) : null;
        if (character == null)
        {
            return;
        }
        character.realmId = sessionManager.realm.id;
        sessionManager.realm.AddCharacter(character);
        // The cast gives both branches of the conditional one delegate type; a blank-name
        // character is finished without a skin.
        sessionManager.PersEnter(character).Completed += HandleDone(mode == Mode.CreateCharaterWithBlankName ? (Action)Finish : SetSkin);
    }

    private void SetSkin()
    {
        sessionManager.SetSkin(skinId_).Completed += HandleDone(Finish);
    }

    /// <summary>
    /// A handler that goes on to next when the request succeeded; a failure has already been
    /// shown through HttpService.UnhandledError and leaves the window open.
    /// </summary>
    private EventHandler<EventArgs> HandleDone(Action next)
    {
        return (sender, e) =>
        {
            if (((HttpCommandTask)sender).success)
            {
                next();
            }
        };
    }

    private void Finish()
    {
        ChatManager.TryConnect();
        Close();
        ReportCompleted();
    }
}
