/*
 * Drives the sign-in flow as a chain of windows: authorization, realm selection, character
 * selection, and character creation branching off selection. Each window's Completed event starts
 * the next step, and finishing selection or creation raises Completed. Windows are created on
 * first use and reused; their handlers are attached once at creation, except the authorization
 * window, which serves both normal sign-in and EmailConfirm and has its handler swapped on each
 * start. The EmailConfirm path closes the auth window and reports completion at once, skipping
 * realm and character steps.
 */
using TelnoFen.MagicCraft.Authorization;
using System;

public class InGameAuthManager
{
    private AuthWindowController authWindow_;
    private CreateCharacterWindow createCharacterWindow_;
    private SelectCharacterWindow selectCharacterWindow_;
    private SelectRealmWindow selectRealmWindow_;

    public event Action Completed;

    public void SetNameAndSkin()
    {
        // Skips the earlier steps and opens creation directly in the name-and-skin mode.
        Step3_CreateNewCharacter(CreateCharacterWindow.Mode.SetNameAndSkin);
    }

    public void StartAuthorize()
    {
        Step0_Authorize();
    }

    public void SwitchToRegistration()
    {
        // authWindow_ is only created by Step0_Authorize or EmailConfirm, so one of them must have
        // run first.
        this.authWindow_.SwitchToRegistration();
    }

    void Step0_Authorize()
    {
        if (authWindow_ == null)
        {
            authWindow_ = new AuthWindowController();
        }
        // The window may have run for EmailConfirm before: its handler and mode are swapped back.
        authWindow_.Completed -= CloseAuth;
        // Removing before adding keeps a second call from subscribing the same handler twice.
        authWindow_.Completed -= this.Step1_SelectRealm;
        authWindow_.Completed += this.Step1_SelectRealm;
        authWindow_.emailConfirm = false;

        authWindow_.Start();
    }

    void Step1_SelectRealm(object sender, EventArgs e)
    {
        this.Step1_SelectRealm();
    }

    internal void SelectRealm()
    {
        Step1_SelectRealm();
    }

    void Step1_SelectRealm()
    {
        if (selectRealmWindow_ == null)
        {
            selectRealmWindow_ = new SelectRealmWindow();
            // Subscribed only when the window is created, so repeated calls never stack handlers.
            selectRealmWindow_.Completed += this.Step2_SelectPers;
        }
        selectRealmWindow_.Start();
    }

    void Step2_SelectPers(object sender, EventArgs e)
    {
        if (selectCharacterWindow_ == null)
        {
            selectCharacterWindow_ = new SelectCharacterWindow();
            selectCharacterWindow_.Completed += ReportComplete;
            selectCharacterWindow_.CreateNewCharacterAuto += CreateNewCharacterAuto;
            selectCharacterWindow_.CreateNewCharacterByUser += CreateNewCharacterByUser;
        }
        selectCharacterWindow_.Start();
    }

    void Step3_CreateNewCharacter(CreateCharacterWindow.Mode mode)
    {
        if (createCharacterWindow_ == null)
        {
            createCharacterWindow_ = new CreateCharacterWindow();
            createCharacterWindow_.Completed += ReportComplete;
        }
        // The one creation window is reused for every mode, so the mode is set before each Start.
        createCharacterWindow_.mode = mode;
        createCharacterWindow_.Start();
    }

    void CreateNewCharacterAuto()
    {
        Step3_CreateNewCharacter(CreateCharacterWindow.Mode.CreateCharaterWithBlankName);
    }

    void CreateNewCharacterByUser()
    {
        Step3_CreateNewCharacter(CreateCharacterWindow.Mode.CreateNormalCharacter);
    }

    private void ReportComplete(object sender, EventArgs e)
    {
        if (null != this.Completed)
        {
            this.Completed();
        }
    }

    internal void EmailConfirm()
    {
        if (authWindow_ == null)
        {
            authWindow_ = new AuthWindowController();
        }
        // The window may have run for Step0_Authorize before: its handler and mode are swapped.
        authWindow_.Completed -= this.Step1_SelectRealm;
        authWindow_.Completed -= CloseAuth;
        authWindow_.Completed += CloseAuth;

        authWindow_.emailConfirm = true;
        authWindow_.Start();
    }

    private void CloseAuth(object sender, EventArgs e)
    {
        WindowsManager windonwsManager;
        SingletonManager.Get(out windonwsManager);
        windonwsManager.ToggleWindow(authWindow_);
        // Passes null event arguments; ReportComplete ignores both sender and arguments.
        ReportComplete(this, null);
    }
}
