/*
 * Maps error codes to localized messages and shows them on the loading screen. Codes registered in
 * Init as informational get a warning log and an ok button. Every other code is logged as an error
 * and gets a restart button, which reloads the Enter game state. Init must run before any
 * HandleError call, because the info list is created there.
 */
using TelnoFen.MagicCraft.GameStates;
using TelnoFen.Server.Input;
using System;
using System.Collections.Generic;

public class DialogueManager : Singleton
{
    LoadingScreenManager _loadingScreenManager;
    List<int> infoMessages;

    public override void Init()
    {
        SingletonManager.TryGet(out _loadingScreenManager);

        infoMessages = new List<int>();
        AddInfo(TelnoFen.Server.Input.ErrorCode.DownloadFile);
        AddInfo(TelnoFen.Server.Input.ErrorCode.SkinNotSelected);
        AddInfo(TelnoFen.Server.Input.ErrorCode.ERR_INPUT_EMAIL_LENGTH);
        AddInfo(TelnoFen.Server.Input.ErrorCode.ERR_INPUT_EMAIL_FORMAT);
        AddInfo(TelnoFen.Server.Input.ErrorCode.ERR_INPUT_EMAIL_UNIQUE);
        AddInfo(TelnoFen.Server.Input.ErrorCode.ERR_INPUT_PASSWD_LENGTH);
        AddInfo(TelnoFen.Server.Input.ErrorCode.ERR_INPUT_NAME_LENGTH);
    }

    private void AddInfo(TelnoFen.Server.Input.ErrorCode code)
    {
        infoMessages.Add((int)code);
    }

    public void HandleError(int errorCode, string errorMessage)
    {
        // Known enum values get their localized text, and the caller's message is dropped. Unknown
        // numbers keep the caller's message.
        if (Enum.IsDefined(typeof(ErrorCode), errorCode))
        {
            ErrorCode code = (ErrorCode)errorCode;
            HandleError(code);
        }
        else
        {
            // An undefined number can never be in the info list, which holds only ErrorCode
            // values, so this path always offers the restart button.
            ShowMessage(errorCode, errorMessage, string.Empty);
        }
    }

    public void HandleError(ErrorCode code, string info = "")
    {
        string message = GetMessage(code);
        ShowMessage((int)code, message, info);
    }

    void Restart()
    {
        GameStateSwitcher.LoadGameStateAsync(GameStateType.Enter);
    }

    string GetMessage(ErrorCode code)
    {
        // The key is "Error_" plus the enum name, so ErrorCode.DownloadFile looks up
        // Error_DownloadFile.
        return Localisations.Get("Error_" + code);
    }

    internal bool IsInfo(int errorCode)
    {
        return infoMessages.Contains(errorCode);
    }

    void ShowMessage(int code, string message, string info = "")
    {
        // The extra info is appended directly, with no separator.
        message += info;

        if (IsInfo(code))
        {
            Log.Warning(message);

            // If no loading screen manager was registered in Init, the message is only logged.
            if (_loadingScreenManager != null)
                _loadingScreenManager.ShowMessage(message, null, "ok");
        }
        else
        {
            string restart = Localisations.Get("UI_RestartButton");
            Log.Error(message);

            if (_loadingScreenManager != null)
                _loadingScreenManager.ShowMessage(message, Restart, restart);
        }
    }
}
