/*
 * Connects the auth model to its view and to the task window it lives in. Start builds both once,
 * routing view clicks into the model and model state changes back into the view. Model errors and
 * messages become non-fatal loading-screen messages, and a successful sign-in or registration
 * completes the task. Each Start then picks the first screen and opens the window.
 */
using System;
using TelnoFen.Infrastructure;

namespace TelnoFen.MagicCraft.Authorization
{
    public class AuthWindowController : AuthGameWindow
    {
        internal bool emailConfirm;
        AuthWindowModel model;
        AuthWindowView view;

        public AuthWindowController()
        {
        }

        public void Dispose()
        {
            if (this.view != null)
            {
                this.view.Dispose();
            }
        }

        public override void Start()
        {
            // Building happens only on the first Start. Init runs before the view is made because
            // the view reads the settings Init creates, and StateChanged is wired before the first
            // SetState below, whose StateChanged call needs a listener.
            if (this.model == null)
            {
                this.model = new AuthWindowModel();
                this.model.AuthSucceed += (sender, args) =>
                {
                    this.ReportCompleted();
                };
                this.model.Init();

                var prefab = this.prefabsManager.InstantiateNGUIIn<AuthConstructorHierarchy>(PrefabNamesNGUI.UIAuthConstructorPanel, conteiner);
                SetContent(prefab.transform, true, true);

                this.view = new AuthWindowView(this.model, prefab, this.hierarchy);
                this.view.ClickHappened += HandleViewClick;
                this.model.StateChanged += HandleModelStateChanged;
                this.model.Error += HandleError;
                this.model.Message += (sender, args) =>
                {
                    this.SendErrorMessage(args.Message, false);
                };
            }

            // With emailConfirm set the window opens on registration; otherwise it opens on
            // sign-in.
            if (this.emailConfirm)
            {
                this.model.SetState(AuthStateType.RegisterNewAccount);
            }
            else
            {
                this.model.SetState(AuthStateType.Authorization);
            }

            this.Open();
        }

        public void SwitchToRegistration()
        {
            this.model.SetState(AuthStateType.RegisterNewAccount);
        }

        void HandleError(object sender, ErrorEventArguments e)
        {
            this.SendErrorMessage(e.Message, false);
        }

        private void HandleModelStateChanged(object sender, EventArgs args)
        {
            this.view.SetState(this.model.State);
        }

        private void HandleViewClick(object sender, WindowAuthViewEventArgs args)
        {
            this.model.Handle(args);
        }
    }
}
