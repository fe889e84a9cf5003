/*
 * Holds the state and rules of the auth window. Init builds the block list of each screen and
 * seeds the shared field values from persisted user data. Handle takes each view click and either
 * logs out or dispatches by State to sign-in or registration handling. Those validate the screen's
 * inputs, save user data and send a request through SessionManager; the task callbacks raise
 * AuthSucceed on success. Validation failures go out on Message, and request errors on Error.
 */
using System;
using System.Collections.Generic;
using TelnoFen.Infrastructure;
using TelnoFen.Utils;

namespace TelnoFen.MagicCraft.Authorization
{
    public class AuthWindowModel
    {
        /// <summary>
        /// The block type of the click being handled; it is set at the start of Handle and reset to
        /// Undefined at its end, so it only means something during that call.
        /// </summary>
        private AuthBlockType clickedButton_;
        /// <summary>
        /// Localised prompts shown when a block fails validation, keyed by block type and filled by
        /// Init.
        /// </summary>
        private Dictionary<AuthBlockType, string> errors_;
        private SessionManager sessionManager_;
        private Dictionary<AuthStateType, AuthStateSettings> settings_;
        private PersistanceUserData userData_;
        private bool checkingSession;

        public event EventHandler<EventArgs> SessionIsInvalid;
        public event EventHandler<EventArgs> AuthSucceed;
        public event EventHandler<MessageEventArguments> Message;
        /// <summary>
        /// A refused login or registration; while nothing listens, HttpService.UnhandledError has it.
        /// </summary>
        public event EventHandler<ErrorEventArguments> Error;
        public event EventHandler<EventArgs> Started;
        public event EventHandler<EventArgs> StateChanged;

        public AuthStateType State
        {
            get;
            private set;
        }

        /// <summary>
        /// Empties the static value store, so a new model starts without field values left by an
        /// earlier one; Init then seeds it.
        /// </summary>
        public AuthWindowModel()
        {
            AuthBlockController.Clear();
        }

        public AuthStateSettings GetSettings(AuthStateType state)
        {
            return settings_[state];
        }

        public void Handle(WindowAuthViewEventArgs args)
        {
            clickedButton_ = args.authBlockType;

            // Logging out works in any state: it wipes the saved credentials and session data,
            // clears the login, password and remember values the view shows, ends the session and
            // returns to sign-in.
            if (clickedButton_ == AuthBlockType.LogOut)
            {
                userData_.remember = false;
                userData_.login = string.Empty;
                userData_.password = string.Empty;
                userData_.sesstionId = string.Empty;
                userData_.userId = string.Empty;
                PersistanceManager.Save(userData_);

                AuthBlockController.SetValue(AuthBlockType.LoginField, string.Empty);
                AuthBlockController.SetValue(AuthBlockType.PasswordField, string.Empty);
                AuthBlockController.SetValue(AuthBlockType.RemeberToggle, false);

                sessionManager_.ClearSesstion();
                
                SetState(AuthStateType.Authorization);
            } 
            else
            {
                switch (State)
                {
                    case AuthStateType.Authorization:
                    {
                        HandleAuthorization();
                        break;
                    }
                    case AuthStateType.RegisterNewAccount:
                    {
                        HandleRegistration();
                        break;
                    }
                    default:
                    {
                        Log.Error("Unsopported AuthStateType {0}", State);
                        break;
                    }
                }
            }
            clickedButton_ = AuthBlockType.Undefined;
        }

        /// <summary>
        /// Must run before Handle or GetSettings, since userData_, sessionManager_ and settings_
        /// are first assigned here.
        /// </summary>
        public void Init()
        {
            PersistanceManager.Get(out userData_);
            SingletonManager.Get(out sessionManager_);

            settings_ = new Dictionary<AuthStateType, AuthStateSettings>();

            AddSettings(AuthStateType.Authorization, Localisations.UI_Auth_Authorization)
                .Add(AuthBlockType.LoginField, Localisations.UI_Auth_Login)
                .Add(AuthBlockType.PasswordField, Localisations.UI_Auth_Password)
                .Add(AuthBlockType.RemeberToggle, Localisations.UI_Auth_Remember)
                .Add(AuthBlockType.SubmitButton, Localisations.Enter);

            AddSettings(AuthStateType.RegisterNewAccount, Localisations.UI_Auth_RegisterNewUser)
                .Add(AuthBlockType.LoginField, Localisations.UI_Auth_Login)
                .Add(AuthBlockType.NewPasswordField, Localisations.UI_Auth_Password)
                .Add(AuthBlockType.SubmitButton, Localisations.UI_Auth_Register);

            // A guest only gets the remember toggle switched on; otherwise the saved login and
            // remember choice are prefilled. No password is prefilled here.
            if (userData_.guestUser)
            {
                AuthBlockController.SetValue(AuthBlockType.RemeberToggle, true);
            }
            else
            {
                AuthBlockController.SetValue(AuthBlockType.LoginField, userData_.login);
                AuthBlockController.SetValue(AuthBlockType.RemeberToggle, userData_.remember);
            }

            // Block types without an entry fall back to a generic "Wrong value" message in
            // TryValidate.
            errors_ = new Dictionary<AuthBlockType, string>();
            errors_[AuthBlockType.LoginField] = Localisations.Get(Localisations.UI_Auth_TypeYourEmail);
            errors_[AuthBlockType.NickField] = Localisations.Get(Localisations.UI_Auth_TypeYourNickname);
            errors_[AuthBlockType.NewPasswordField] = Localisations.Get(Localisations.UI_Auth_TypeYourPassword);
            errors_[AuthBlockType.PasswordField] = Localisations.Get(Localisations.UI_Auth_TypeYourPassword);
        }

        /// <summary>
        /// StateChanged is invoked without a null check, so a listener must be attached before the
        /// first call; the controller attaches one in Start.
        /// </summary>
        public void SetState(AuthStateType state)
        {
            State = state;
            StateChanged(this, new EventArgs());
        }

        AuthStateSettings AddSettings(AuthStateType state, string title)
        {
            AuthStateSettings settings = new AuthStateSettings(state, title);
            settings_.Add(state, settings);
            return settings;
        }

        void HandleAuthorization()
        {
            // Submit validates, saves the remember choice and sends the login; NewAccount only
            // switches screens. Other block types are ignored.
            if (clickedButton_ == AuthBlockType.SubmitButton)
            {
                if (!ValidateInput())
                {
                    return;
                }

                string login = AuthBlockController.GetStringValue(AuthBlockType.LoginField);
                string password = AuthBlockController.GetStringValue(AuthBlockType.PasswordField);
                bool remeber = AuthBlockController.GetBoolValue(AuthBlockType.RemeberToggle);

                // User data is saved before the request is sent, so the remember choice and
                // credentials persist even if the login then fails, and unticking remember erases
                // credentials saved earlier.
                userData_.remember = remeber;

                if (remeber)
                {
                    userData_.login = login;
                    userData_.password = password;
                }
                else
                {
                    userData_.login = string.Empty;
                    userData_.password = string.Empty;
                }
                PersistanceManager.Save(userData_);

                HttpCommandTask httpTask = sessionManager_.SendLogin(login, password, AuthServerCommands.LOGIN, false);
                httpTask.Completed += CheckLogin;
                // This adds the handlers on Error at this moment, not the event itself: handlers
                // added to Error later hear nothing about this request, and if none are attached
                // nothing is added.
                httpTask.Error += Error;
            }
            else if (clickedButton_ == AuthBlockType.NewAccount)
            {
                SetState(AuthStateType.RegisterNewAccount);
            }
        }

        /// <summary>
        /// Success needs both the task's success flag and SessionManager.ReadLogin accepting the
        /// reply; otherwise nothing is raised here.
        /// </summary>
        void CheckLogin(object sender, EventArgs e)
        {
            HttpCommandTask task = (HttpCommandTask)sender;
            task.Completed -= CheckLogin;
            if (task.success)
            {
                if (sessionManager_.ReadLogin(task))
                {
                    AuthSucceed(this, null);
                }
            }
        }

        void HandleRegistration()
        {
            if (clickedButton_ == AuthBlockType.SubmitButton)
            {
                if (!ValidateInput())
                {
                    return;
                }

                string login = AuthBlockController.GetStringValue(AuthBlockType.LoginField);
                string password = AuthBlockController.GetStringValue(AuthBlockType.NewPasswordField);

                HttpCommandTask httpTask = sessionManager_.SendLogin(login, password, AuthServerCommands.EMAIL_CONFIRM, true);
                httpTask.Completed += CheckEmailConfirm;
                httpTask.Error += Error;
            }
            else if (clickedButton_ == AuthBlockType.BackButton)
            {
                SetState(AuthStateType.Authorization);
            }
        }

        /// <summary>
        /// On success, the login and new password are read from the shared store when the reply
        /// arrives, not when the request was sent. They are saved as a remembered non-guest
        /// account, so the next Init prefills that login.
        /// </summary>
        void CheckEmailConfirm(object sender, EventArgs e)
        {
            HttpCommandTask task = (HttpCommandTask)sender;
            task.Completed -= CheckEmailConfirm;
            if (task.success)
            {
                userData_.login = AuthBlockController.GetStringValue(AuthBlockType.LoginField);
                userData_.password = AuthBlockController.GetStringValue(AuthBlockType.NewPasswordField);

                userData_.guestUser = false;
                userData_.remember = true;
                PersistanceManager.Save(userData_);

                AuthSucceed(this, null);
            }
        }

        /// <summary>
        /// A block passes if it is not an input or if its stored string is non-empty. Any
        /// exception, such as a bool stored under an input type making the string cast fail, counts
        /// as a failure. The block's prompt, or a generic message, then goes out on Message.
        /// </summary>
        private bool TryValidate(AuthBlockController input)
        {
            try
            {
                if (EnumUtils.Contains(AuthBlockType.IsInput, input.type))
                {
                    string stringValue = AuthBlockController.GetStringValue(input.type);
                    if (!string.IsNullOrEmpty(stringValue))
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            catch { }

            string message = errors_.ContainsKey(input.type) ? errors_[input.type] : string.Format("Wrong value for {0}", input.type.ToString());

            UpdateMessage(message);

            return false;
        }

        private void UpdateMessage(string message)
        {
            if (Message != null)
            {
                Message(this, new MessageEventArguments(message));
            }
        }

        /// <summary>
        /// Stops at the first failing block, so at most one prompt is sent per submit. Example: on
        /// sign-in with a login typed but an empty password, LoginField passes and PasswordField
        /// fails. Its password prompt is raised and false is returned, so no request is sent.
        /// </summary>
        private bool ValidateInput()
        {
            AuthStateSettings settings = GetSettings(State);

            foreach (AuthBlockController input in settings.inputs.Values)
            {
                if (!TryValidate(input))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
