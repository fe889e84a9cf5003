using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BackendStandIn;
using PlayerStandIn;
using TelnoFen;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Authorization;
using TelnoFen.MagicCraft.GameStates;
using TelnoFen.MagicCraft.Network.Chat;
using UnityEngine;
using Xunit;
using static TestFrames;

/// <summary>
/// From LoadSession to InitSession: the game started by its Executer, played through its windows,
/// against the backend stand-in on a free port.
/// </summary>
public class SessionTests : IDisposable
{
    readonly Backend backend_ = Backend.Start(0, Backend.DefaultDataFolder);
    /// <summary>
    /// Unique run folder for this instance: a GUID in "N" format (32 hex digits, no dashes), passed
    /// to Host.Boot on every launch.
    /// </summary>
    readonly string run_ = Path.Combine(Path.GetTempPath(), "session-tests", Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        // The game's threads are wound down while the backend still answers, and only then is the
        // backend stopped.
        StopGame();
        backend_.Stop();
        // ContentManager.Obsolete is static and is only ever set by the content check. It is
        // cleared here as well as before each launch, so a test that met an obsolete build does
        // not leave the flag set for the next test.
        NotObsolete();
    }

    void Launch(PersistanceUserData saved = null)
    {
        // Cleared before every start for the same reason: a start must not inherit an obsolete
        // verdict from an earlier one.
        NotObsolete();
        TestFrames.Launch(backend_, run_, saved);
    }

    /// <summary>Started without a saved session, the e-mail and password typed in the login window and sent.</summary>
    void LogIn(User user, string password)
    {
        Launch();
        Reach(GameStateType.MainMenu);
        // Buttons are found by their localised label, which relies on Launch setting the host
        // language to English.
        Click(Localisations.Get("UI_MainMenu_Auth"));
        Type("LoginField", user.email);
        Type("PasswordField", password);
        Click(Localisations.Enter);
    }

    /// <summary>
    /// Every user made here has the password "secret1", which the login tests type.
    /// </summary>
    User AddUser(string email, bool guest = false) => backend_.State.AddUser(email, "secret1", guest);

    static PersistanceUserData SavedNow()
    {
        // Reads back what the game itself persisted, so asserts check what the game wrote rather
        // than what Launch saved.
        PersistanceManager.Get(out PersistanceUserData saved);
        return saved;
    }

    static void Click(string text)
    {
        UIButton button = null;
        // Pumps frames until some button whose child label text equals text exists. After the
        // default 30 s it fails with the text in the message.
        Assert.True(Pump(() => (button = ScreenReader.All<UIButton>().FirstOrDefault(b => b.GetComponentInChildren<UILabel>().text == text)) != null), "no button " + text);
        // The click is delivered as the OnClick message the button handles, not as simulated
        // input.
        button.SendMessage("OnClick");
    }

    /// <summary>
    /// Sets the value at once without pumping. The field must already exist, or First throws.
    /// </summary>
    static void Type(string input, string text) => ScreenReader.All<UIInput>().First(i => i.name == input).value = text;

    /// <summary>The open dialog showing the text of this key (texts come with the content).</summary>
    static UIDialogWindowHierarchy Dialog(string key)
    {
        UIDialogWindowHierarchy dialog = null;
        // Matches on the localised message, not on the key. If two open dialogs show the same
        // text, the first one found is returned.
        Assert.True(Pump(() => (dialog = ScreenReader.All<UIDialogWindowHierarchy>().FirstOrDefault(d => d.message.text == Localisations.Get(key))) != null), "no dialog " + key);
        return dialog;
    }

    static void Ok(string key, string button = "ok")
    {
        UIDialogWindowHierarchy dialog = Dialog(key);
        // The OK label may show the raw key or its localised text, so either one is accepted.
        Assert.Contains(dialog.okButtonMessage.text, new[] { button, Localisations.Get(button) });
        dialog.okButton.SendMessage("OnClick");
    }

    [Fact]
    public void SavedSession_RestoredWithPingServersServerEnterPersEnter_InitSession()
    {
        User user = AddUser("hero@mail.com");
        Session session = backend_.State.OpenSession(user);
        Character hero = backend_.State.AddCharacter(user, backend_.State.Realms[0], "Hero");
        // The saved data names realm "1" and the hero's id together with an open sid, so the
        // restore needs neither a login nor a new character.
        Launch(Saved(user, session.sid, "1", hero.persId));

        Reach(GameStateType.InitSession);
        // One each of ping, servers, server_enter and pers_enter, and no login or pers_create: the
        // saved sid was accepted as it stands.
        Assert.Equal(new[] { 1, 1, 1, 1, 0, 0 }, new[] { Requests(backend_, "ping"), Requests(backend_, "servers"), Requests(backend_, "server_enter"), Requests(backend_, "pers_enter"), Requests(backend_, "login"), Requests(backend_, "pers_create") });
        Assert.Same(hero, session.character);
        var sessionManager = SingletonManager.Get<SessionManager>();
        // The lua server is the backend URL plus "realm/" and the saved realm id.
        Assert.Equal(backend_.Url + "realm/1", sessionManager.luaServer);
        Assert.Equal(hero.persId, sessionManager.Data["pers_id"]);
    }

    [Fact]
    public void ExpiredSession_StoredLoginOnce_MissingCharacterCreated_InitSession()
    {
        User user = AddUser("hero@mail.com");
        // Sid "expired" was never opened on the backend and "gone" is no character, so both parts
        // of the restore must fall back.
        Launch(Saved(user, "expired", "1", "gone"));

        Reach(GameStateType.InitSession);
        // One login replaces the session, then one pers_create makes a character in place of the
        // missing one before it is entered.
        Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { Requests(backend_, "ping"), Requests(backend_, "login"), Requests(backend_, "pers_create"), Requests(backend_, "pers_enter") });
        Session session = backend_.State.Sessions.Values.Single();
        // The sid from the fallback login replaces the stale one in the saved data.
        Assert.Equal(session.sid, SavedNow().sesstionId);
        // A character created this way has an empty name.
        Assert.Equal(string.Empty, session.character.name);
        Assert.Equal(session.character.persId, SavedNow().persId);
    }

    [Fact]
    public void SavedRealmGone_LoginFallbackTakenOnce_MainMenuWithSessionCleared()
    {
        User user = AddUser("hero@mail.com");
        // An open session, but realm "9" as the saved realm.
        Launch(Saved(user, backend_.State.OpenSession(user).sid, "9", "p1"));

        Reach(GameStateType.MainMenu);
        // The asserts expect one login and a second servers request, but no server_enter, before
        // the game ends in the main menu.
        Assert.Equal(new[] { 1, 2, 0 }, new[] { Requests(backend_, "login"), Requests(backend_, "servers"), Requests(backend_, "server_enter") });
        Assert.Empty(SingletonManager.Get<SessionManager>().Data);
    }

    [Fact]
    public void SavedCharacterOnAnotherRealm_RefusedPersEnter_EndsInMainMenu()
    {
        User user = AddUser("hero@mail.com");
        Character nomad = backend_.State.AddCharacter(user, backend_.State.Realms[1], "Nomad");
        // The saved realm is "1", but Nomad lives on Realms[1].
        Launch(Saved(user, backend_.State.OpenSession(user).sid, "1", nomad.persId));

        Reach(GameStateType.MainMenu);
        // pers_enter is refused, tried again after one login, and refused again, which leaves the
        // game in the main menu.
        Assert.Equal(new[] { 2, 1 }, new[] { Requests(backend_, "pers_enter"), Requests(backend_, "login") });
    }

    [Fact]
    public void GuestWithoutSession_GuestSessionRestoreDialog_RestartReloads()
    {
        // Only a guest flag, with no session or credentials, so there is nothing the guest restore
        // can use.
        Launch(new PersistanceUserData { guestUser = true });

        Reach(GameStateType.LoadSession);
        // The state object is kept so that the reloaded LoadSession can be told apart from this
        // one, which has the same type.
        GameState first = State;
        Ok("Error_GuestSessionRestore", "UI_RestartButton");
        Assert.True(Pump(() => State != first && State?.type == GameStateType.LoadSession));
    }

    [Fact]
    public void NoInternet_MessageThenOkRunsTheRestoreAgain()
    {
        Launch();
        // Set after Launch: the Executer only runs on the next frame, so the first restore already
        // sees no network.
        Host.Reachability = NetworkReachability.NotReachable;

        Dialog("Error_No_Internet_Connection");
        // While the message is shown, the game stays in LoadSession.
        Assert.Equal(GameStateType.LoadSession, State.type);
        Host.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // Reachability is restored before OK, so the repeated restore gets through. With nothing
        // saved, it lands in the main menu.
        Ok("Error_No_Internet_Connection");
        Reach(GameStateType.MainMenu);
    }

    [Fact]
    public void NoSession_MainMenu_PlayAsGuest_RealmChosen_BlankCharacter_InitSession()
    {
        Launch();
        Reach(GameStateType.MainMenu);
        // With nothing saved, the client sends neither a ping nor a login before the menu.
        Assert.Equal(0, Requests(backend_, "ping") + Requests(backend_, "login"));

        Click(Localisations.Get("UI_MainMenu_Play"));
        // Emerald is the realm the asserts below show as "1".
        Click("Emerald");
        Reach(GameStateType.InitSession);
        User guest = backend_.State.Users.Values.Single();
        Character character = backend_.State.Characters.Values.Single();
        Assert.True(guest.guest);
        // The guest's character is blank-named, lives on realm "1", and the saved user id is the
        // new guest's id.
        Assert.Equal(new[] { "1", string.Empty, guest.userId.ToString() }, new[] { character.realmId, character.name, SavedNow().userId });
        PersistanceUserData saved = SavedNow();
        Assert.True(saved.guestUser && saved.guestPers && saved.remember);
        Assert.Equal(guest.email, saved.login);
        // A blank guest character gets no skin set.
        Assert.Equal(0, Requests(backend_, "set_skin"));
    }

    [Fact]
    public void Login_EmptyFieldsTold_Remembered_CharacterChosen_InitSession_ChatConnected_LogOutForgetsThePassword()
    {
        User user = AddUser("hero@mail.com");
        Character hero = backend_.State.AddCharacter(user, backend_.State.Realms[1], "Hero");
        Launch();
        Reach(GameStateType.MainMenu);
        Click(Localisations.Get("UI_MainMenu_Auth"));

        // Enter with both fields empty asks for the e-mail first. With only the e-mail filled, it
        // asks for the password. Neither attempt reaches the server.
        Click(Localisations.Enter);
        Ok(nameof(Localisations.UI_Auth_TypeYourEmail));
        Type("LoginField", user.email);
        Click(Localisations.Enter);
        Ok(nameof(Localisations.UI_Auth_TypeYourPassword));
        Assert.Equal(0, Requests(backend_, "login"));

        Type("PasswordField", "secret1");
        // The toggle is found by its object name, as spelled in the window.
        ScreenReader.All<UIToggle>().First(t => t.name == "RemeberToggle").value = true;
        Click(Localisations.Enter);
        // Amber is realm "2", where the hero lives. Picking Hero enters that character without
        // creating one.
        Click("Amber");
        Click("Hero");
        Reach(GameStateType.InitSession);
        PersistanceUserData saved = SavedNow();
        Assert.True(saved.remember);
        Assert.Equal(new[] { user.email, "secret1", "2", hero.persId, backend_.State.Sessions.Values.Single().sid },
            new[] { saved.login, saved.password, saved.realmId, saved.persId, saved.sesstionId });
        // The chat connects only after the state is reached, so the listener count is pumped for.
        Assert.True(Pump(() => backend_.State.ChatListeners.Count == 1), "the named character's chat is not connected");

        // A fresh AuthWindowModel, outside any window, is enough to log out. It only needs a
        // StateChanged handler and Init before Handle.
        var auth = new AuthWindowModel();
        auth.StateChanged += delegate { };
        auth.Init();
        auth.Handle(new WindowAuthViewEventArgs(AuthBlockType.LogOut));
        // Logging out blanks both the saved login and the saved password.
        Assert.Equal(new[] { string.Empty, string.Empty }, new[] { SavedNow().login, SavedNow().password });
    }

    [Fact]
    public void Login_WrongPassword_ServerReasonShownByTheWindow_AgainWithTheRightOne()
    {
        User user = AddUser("hero@mail.com");
        LogIn(user, "wrong");

        // The server's reason text is used as the dialog key.
        Ok("Wrong e-mail or password");
        // A refused login is not followed by a servers request.
        Assert.Equal(0, Requests(backend_, "servers"));
        Type("PasswordField", "secret1");
        Click(Localisations.Enter);
        // The retry reaches the realm choice, so the same window works after the refusal.
        Click("Emerald");
    }

    /// <summary>The user's character played on the island from a saved session, the in-game menu opened.</summary>
    void OpenTheMenuOnTheIsland(User user, Character character)
    {
        // The saved realm "1" is Realms[0], so the start enters the island directly.
        Launch(Saved(user, backend_.State.OpenSession(user).sid, "1", character.persId));
        Reach(GameStateType.PrivateIsland);
        Component menu = null;
        // Only the presence of the menu button counts; its disabled output is ignored.
        Assert.True(Pump(() => (menu = ScreenReader.FindClickable("UIMenuButton", out bool disabled)) != null), "no menu button");
        menu.SendMessage("OnClick");
    }

    [Fact]
    public void GuestRegistersOnTheIsland_ShortPasswordRefused_ServerReasonShown()
    {
        User guest = AddUser("guest1@guest.local", true);
        // A guest with a blank-named character on realm "1".
        OpenTheMenuOnTheIsland(guest, backend_.State.AddCharacter(guest, backend_.State.Realms[0], string.Empty));
        Click(Localisations.Get("UI_InGameMenu_Login"));
        Type("LoginField", "me@mail.com");
        Type("NewPasswordField", "abc");
        Click(Localisations.UI_Auth_Register);

        // The three-letter password is refused by the server, and the user stays a guest.
        Ok("Password length");
        Assert.True(guest.guest);
    }

    [Fact]
    public void NewUserCreatesCharacter_SkinAndNameLengthTold_NamedWithSkin_InitSession()
    {
        User user = AddUser("hero@mail.com");
        LogIn(user, "secret1");
        // This user has no character on Emerald, so the character creation window opens.
        Click("Emerald");
        CreateCharacterWindowHierarchy window = null;
        Assert.True(Pump(() => (window = ScreenReader.All<CreateCharacterWindowHierarchy>().FirstOrDefault()) != null));

        Type("input", "Alice");
        window.submit.SendMessage("OnClick");
        // Submitting before a skin is picked is refused by the window.
        Ok("Error_SkinNotSelected");
        // Two skin toggles share a parent with the skin cell.
        Assert.Equal(2, ScreenReader.All<UIToggle>().Count(t => t.transform.parent == window.skinCell.transform.parent));
        // Miner is the skin the asserts below expect as id 2.
        ScreenReader.All<UIToggle>().First(t => t.name == "Miner").value = true;
        // A two-letter name is refused for its length.
        Type("input", "Al");
        window.submit.SendMessage("OnClick");
        Ok("Error_ERR_INPUT_NAME_LENGTH");
        Type("input", "Alice");
        window.submit.SendMessage("OnClick");

        Reach(GameStateType.InitSession);
        Character alice = backend_.State.Characters.Values.Single();
        Assert.Equal(new object[] { "Alice", 2, "1" }, new object[] { alice.name, alice.skinId, alice.realmId });
        Assert.Same(alice, backend_.State.Sessions.Values.Single().character);
    }

    [Fact]
    public void ObsoleteClientGuest_RegistersEmail_TakenEmailTold_GuestBecomesAccount()
    {
        User guest = AddUser("guest1@guest.local", true);
        AddUser("taken@mail.com");
        // Every build is raised to "99.0.0", which makes the content check see the client as
        // obsolete.
        backend_.State.Builds.ForEach(build => build.build = "99.0.0");
        // Empty realm and character ids: a bare guest session.
        Launch(Saved(guest, backend_.State.OpenSession(guest).sid, string.Empty, string.Empty));

        // The guest is first told to register. The obsolete-version dialog then stays open while
        // the register fields are filled.
        Ok("UI_Register_Warning");
        Dialog("Obsolete_Version_Standalone");
        Type("LoginField", "taken@mail.com");
        Type("NewPasswordField", "secret2");
        Click(Localisations.UI_Auth_Register);
        // The taken e-mail is refused. The password typed stays in its field for the second try.
        Ok("E-mail taken");
        Type("LoginField", "me@mail.com");
        Click(Localisations.UI_Auth_Register);

        Assert.True(Pump(() => !guest.guest && !SavedNow().guestUser));
        Assert.Equal(new[] { "me@mail.com", "secret2" }, new[] { guest.email, guest.passwd });
        Assert.True(SavedNow().remember);
        Assert.Equal("me@mail.com", SavedNow().login);
        // One email_confirm request is counted for each register attempt, the refused one
        // included.
        Assert.Equal(2, Requests(backend_, "email_confirm"));
    }

    [Fact]
    public void LogoutFromTheMenu_ForgetsTheLogin_NextStartDoesNotLogIn()
    {
        User user = AddUser("hero@mail.com");
        // Credentials but no session, so the start logs in once and stops in the main menu.
        Launch(Saved(user, string.Empty, string.Empty, string.Empty));
        Reach(GameStateType.MainMenu);
        Assert.Equal(1, Requests(backend_, "login"));

        Click(Localisations.Get("UI_MainMenu_Settings"));
        // Logout asks for confirmation, which is answered with the "yes" button.
        Click(Localisations.Get("UI_InGameMenu_Logout"));
        Ok(nameof(Localisations.UI_Auth_LogoutConfirm), "yes");
        GameState menu = State;
        // A new MainMenu state object shows that the game restarted.
        Assert.True(Pump(() => State != menu && State?.type == GameStateType.MainMenu));
        // Still one login in total: on the way back the forgotten credentials are not used.
        Assert.Equal(1, Requests(backend_, "login"));
        Assert.False(SavedNow().remember);
        Assert.Equal(string.Empty, SavedNow().login);
    }

    [Fact]
    public void LoggedOutAndInAgain_ChatSendsAsTheNewSession_OnOneSocket()
    {
        User user = AddUser("hero@mail.com");
        OpenTheMenuOnTheIsland(user, backend_.State.AddCharacter(user, backend_.State.Realms[0], "Hero"));
        // Each chat connection sends one "CHAT get_history", so this count tracks connections. The
        // first comes with the island.
        Assert.True(Pump(() => backend_.State.CountRequests("CHAT get_history") == 1), "chat not connected");
        Click(Localisations.Get("UI_InGameMenu_Logout"));
        Ok(nameof(Localisations.UI_Auth_LogoutConfirm), "yes");
        Reach(GameStateType.MainMenu);
        Click(Localisations.Get("UI_MainMenu_Auth"));
        Type("LoginField", user.email);
        Type("PasswordField", "secret1");
        Click(Localisations.Enter);
        Click("Emerald");
        Click("Hero");
        // After logging in again, a second history request but still one listener, so the earlier
        // socket is gone.
        Assert.True(Pump(() => backend_.State.CountRequests("CHAT get_history") == 2 && backend_.State.ChatListeners.Count == 1), "not one chat socket");

        ChatManager chat = SingletonManager.Get<ChatManager>();
        chat.SendMessage("again");
        Assert.True(Pump(() => chat.GetFirstChannel().Messages.Count == 1), "not echoed");
        // Extra frames give any second echo time to arrive, which Single would then reject.
        Frames(30);
        Assert.Equal("again", chat.GetFirstChannel().Messages.Single().text);
        // The backend's first channel holds the same single message, sent under the new session.
        Assert.Equal("again", (string)backend_.State.ChatChannels[0].Messages.Single().Properties["text"]);
    }

    [Fact]
    public void ResumeOnTheIsland_PingRefused_RestartsAtEnter()
    {
        User user = AddUser("hero@mail.com");
        Session session = backend_.State.OpenSession(user);
        Character hero = backend_.State.AddCharacter(user, backend_.State.Realms[0], "Hero");
        Launch(Saved(user, session.sid, "1", hero.persId));
        Reach(GameStateType.PrivateIsland);
        LoadingScreenManager loading = SingletonManager.Get<LoadingScreenManager>();
        // Waits up to 30 s for the splash to hide, so the island is really shown before pausing.
        Assert.True(Pump(() => !loading.SplashScreen.gameObject.activeSelf, 30000), "island not shown");
        GameState island = State;

        // Pause and resume makes the client ping again. With the session alive, the island state
        // object is kept.
        Host.Pause(true);
        Host.Pause(false);
        Assert.True(Pump(() => Requests(backend_, "ping") == 2));
        Host.Frames(10);
        Assert.Same(island, State);
        // Every session is dropped while the state is locked, so the next resume's ping is
        // refused.
        lock (backend_.State)
            backend_.State.Sessions.Clear();
        Host.Pause(true);
        Host.Pause(false);
        // A refused ping sends the game back to a new LoadSession.
        Assert.True(Pump(() => State != island && State?.type == GameStateType.LoadSession));
    }

    [Fact]
    public void LoadingScreens_IndicatorDotsCycle_TutorialPagesThenSkip()
    {
        // Instead of launching the game, only the singletons the loading screens need are added by
        // hand.
        Host.Boot(Path.Combine(AppContext.BaseDirectory, "Resources"), run_);
        SingletonManager.Dispose();
        SingletonManager.Init("test");
        AddEvents();
        SingletonManager.Add<NGUIManager>(false);
        SingletonManager.Add<PrefabsManager>(false);
        SingletonManager.Add<CursorManager>(false);
        // The second argument true makes LoadingScreenManager permanent, as in
        // SingletonManagerTests.
        var loading = SingletonManager.Add<LoadingScreenManager>(true);
        // The Init phase has to run before the screens are shown.
        SingletonManager.InitiatePhase(TelnoFen.Infrastructure.SingletonManagerCore.SingletonPhase.Init);

        loading.ShowSplashScreen(true, "Wait");
        var texts = new System.Collections.Generic.List<string>();
        for (int i = 0; i < 100; i++)
        {
            Host.Frame();
            string text = loading.SplashScreen.loadingLabel.text;
            // Collects each new non-empty label text in order, skipping repeats across frames.
            if (text.Length > 0 && texts.LastOrDefault() != text)
                texts.Add(text);
        }
        string loadingText = Localisations.Get("UI_Loading");
        // Over 100 frames the dots go one, two, none, then one again.
        Assert.Equal(new[] { loadingText + ".", loadingText + "..", loadingText, loadingText + "." }, texts.Take(4).ToArray());
        Assert.Equal("Wait", loading.SplashScreen.description.text);

        loading.ShowTutorialScreen();
        TutorialScreenHierarchy tutorial = loading.TutorialScreen;
        // The tutorial shows the cursor, and Play hides it again.
        Assert.True(SingletonManager.Get<CursorManager>().Visible);
        Assert.Equal(Localisations.Get("tutor_text_1"), tutorial.description.text);
        tutorial.nextButton.SendMessage("OnClick");
        Assert.Equal(Localisations.Get("tutor_text_2"), tutorial.description.text);
        Assert.Same(tutorial.tutorialImages[1], tutorial.texture.mainTexture);
        tutorial.playButton.SendMessage("OnClick");
        Assert.False(tutorial.gameObject.activeSelf);
        Assert.False(SingletonManager.Get<CursorManager>().Visible);
        // The splash goes away only once CanHideLoadingScreen is called.
        loading.CanHideLoadingScreen();
        Assert.False(loading.SplashScreen.gameObject.activeSelf);
    }
}
