/*
 * Restores a saved session without user input as a chain of asynchronous HTTP steps, each started
 * from the previous task's Completed event. It first reads reachability on a Unity-thread queue
 * and reports it; if online it pings with the stored session, fetches servers, enters the
 * remembered realm, then enters the remembered character or creates one, and on success sets
 * hasSession and connects chat. A failing step drops to a login fallback that signs in with stored
 * credentials and rejoins at the server list; when that is unavailable or fails,
 * SessionCheckingCompleted is raised with hasSession false. SessionCheckingCompleted is raised
 * without a null check, so a handler must be attached before TryResoreSession.
 */
namespace TelnoFen.MagicCraft
{
    using System;
    using Authorization;
    using Infrastructure;
    using TelnoFen.Infrastructure;
    using Network.Chat;
    using UnityEngine;

    public class AutoSessionManager : SessionManager
    {
        public event System.Action InternetConnectionCheckingCompleted;
        public event Action SessionCheckingCompleted;

        private PingTask pingServerTask_;

        /// <summary>
        /// Starts false and is only set by ClearSesstion, so the login fallback runs at most once
        /// per ClearSesstion and never on an instance where it wasn't called.
        /// </summary>
        private bool tryRestoreSessionByLogin_;

        private QueueManager queueManager_;

        public bool hasInternetConnection { get; private set; }

        public bool hasSession { get; private set; }

        public override void ClearSesstion()
        {
            base.ClearSesstion();
            // Re-arms the one login attempt for the next restore.
            this.tryRestoreSessionByLogin_ = true;
            this.hasSession = false;
        }

        public void TryResoreSession()
        {
            this.EnterStep0_CheckInternetConnection();
        }

        private void CreateSessionFromLogin()
        {
            if (this.tryRestoreSessionByLogin_)
            {
                // Cleared before logging in, so if a later step fails after login the chain ends
                // instead of logging in again.
                this.tryRestoreSessionByLogin_ = false;
                this.LoginStep0_CreateSessionFromLogin();
                return;
            }

            this.SessionCheckingCompleted();
        }

        private void EnterStep0_CheckInternetConnection()
        {
            Log.Info("Checking Internet Connection");
            SingletonManager.Get(out this.queueManager_);
            TaskQueue unity = this.queueManager_.AddUnityThreadQueue();
            unity.allowSync = false;

            // Both tasks go on the same queue in this order, so the report reads
            // hasInternetConnection only after the check has set it.
            this.queueManager_.AddTask(this.CheckInternetUnity, unity);
            this.queueManager_.AddTask(this.ReportInternetConnection, unity);
        }

        private void CheckInternetUnity()
        {
            NetworkReachability internetAccess = Application.internetReachability;
            // Any reachability other than NotReachable counts as online; this says nothing about
            // whether the game server answers.
            this.hasInternetConnection = internetAccess != NetworkReachability.NotReachable;
        }

        private void EnterStep1_CheckSession()
        {
            int userId;
            // Every stored id must be present, remember set, and the user id numeric; for example
            // a user id of "abc" fails TryParse and goes to the fallback.
            if (!string.IsNullOrEmpty(this.persistanceUserData.sesstionId) &&
                !string.IsNullOrEmpty(this.persistanceUserData.realmId) &&
                !string.IsNullOrEmpty(this.persistanceUserData.persId) &&
                this.persistanceUserData.remember &&
                int.TryParse(this.persistanceUserData.userId, out userId))
            {
                // Installs the stored user and session id before the ping that tests them.
                this.SetSesstionUser(userId, this.persistanceUserData.sesstionId, false);
                HttpCommandTask ping = this.HttpService.Send("ping");
                ping.Completed += this.EnterStep2_HandlePingCompleted;
                return;
            }

            this.hasSession = false;
            this.CreateSessionFromLogin();
        }

        private void EnterStep2_HandlePingCompleted(object sender, EventArgs e)
        {
            HttpCommandTask task = (HttpCommandTask)sender;
            task.Completed -= this.EnterStep2_HandlePingCompleted;

            if (task.success)
            {
                this.EnterStep3_GetServers();
            }
            else
            {
                this.CreateSessionFromLogin();
            }
        }

        private void EnterStep3_GetServers()
        {
            HttpCommandTask serversTask = this.GetServers();
            serversTask.Completed += this.EnterStep4_HandleServers;
        }

        private void EnterStep4_HandleServers(object sender, EventArgs e)
        {
            HttpCommandTask task = (HttpCommandTask)sender;
            // The login path also ends here, so it too needs remember and a realm id, and the
            // realm must appear in the fetched list by id; otherwise the fallback runs.
            if (this.ReadServers(task) &&
                this.persistanceUserData.remember &&
                !string.IsNullOrEmpty(this.persistanceUserData.realmId))
            {
                foreach (RealmData realm in this.ServersInfo.realms.Values)
                {
                    if (realm.id == this.persistanceUserData.realmId)
                    {
                        this.EnterStep5_ServerEnter(realm);
                        return;
                    }
                }
            }

            this.CreateSessionFromLogin();
        }

        private void EnterStep5_ServerEnter(RealmData realm)
        {
            HttpCommandTask serverEnterTask = this.ServerEnter(realm);
            serverEnterTask.Completed += this.EnterStep6_HandleServerEnderResponce;
        }

        private void EnterStep6_HandleServerEnderResponce(object sender, EventArgs e)
        {
            HttpCommandTask task = (HttpCommandTask)sender;
            if (this.ReadServerEnter(task))
            {
                CharacterData pers;
                // A remembered character found on the server is entered; otherwise a character is
                // created with an empty name and then entered.
                if (!string.IsNullOrEmpty(this.persistanceUserData.persId) &&
                    this.ServersInfo.characters.TryGetValue(this.persistanceUserData.persId, out pers))
                {
                    HttpCommandTask persEnterTask = this.PersEnter(pers);
                    persEnterTask.Completed += this.HandlePersEnter;
                }
                else
                {
                    HttpCommandTask persCreateTask = this.PersCreate(string.Empty);
                    persCreateTask.Completed += this.EnterStep7_HandlePersCreate;
                }
            }
            else
            {
                this.CreateSessionFromLogin();
            }
        }

        private void EnterStep7_HandlePersCreate(object sender, EventArgs e)
        {
            HttpCommandTask task = (HttpCommandTask)sender;
            // A failed create, or a reply without pers_id, goes on to the login fallback.
            CharacterData pers = task.success ? this.ReadPres(task, string.Empty) : null;
            if (pers != null)
            {
                HttpCommandTask persEnterTask = this.PersEnter(pers);
                persEnterTask.Completed += this.HandlePersEnter;
            }
            else
            {
                this.CreateSessionFromLogin();
            }
        }

        private void HandlePersEnter(object sender, EventArgs e)
        {
            HttpCommandTask task = (HttpCommandTask)sender;
            Log.Info("Pers Enter task: " + task);
            if (task.success)
            {
                // The only place hasSession becomes true.
                this.hasSession = true;

                ChatManager.TryConnect();

                this.SessionCheckingCompleted();
            }
            else
            {
                this.CreateSessionFromLogin();
            }
        }

        private void LoginStep0_CreateSessionFromLogin()
        {
            if (!string.IsNullOrEmpty(this.persistanceUserData.login) &&
                   !string.IsNullOrEmpty(this.persistanceUserData.password) &&
                   this.persistanceUserData.remember)
            {
                HttpCommandTask loginTask = this.SendLogin(this.persistanceUserData.login, this.persistanceUserData.password, "login", false);
                loginTask.Completed += this.LoginStep1_HandleLoginTaskCompleted;
            }
            else
            {
                // Without stored credentials or with remember off, the check ends with no session.
                this.SessionCheckingCompleted();
            }
        }

        private void LoginStep1_HandleLoginTaskCompleted(object sender, EventArgs e)
        {
            HttpCommandTask task = (HttpCommandTask)sender;
            task.Completed -= this.LoginStep1_HandleLoginTaskCompleted;
            if (this.ReadLogin(task))
            {
                // A fresh login skips the ping and continues from the server list.
                this.EnterStep3_GetServers();
            }
            else
            {
                this.SessionCheckingCompleted();
            }
        }

        private void ReportInternetConnection()
        {
            // Raised whether or not the device is online.
            if (null != this.InternetConnectionCheckingCompleted)
            {
                this.InternetConnectionCheckingCompleted();
            }

            // When offline the chain stops here and SessionCheckingCompleted is never raised.
            if (this.hasInternetConnection)
            {
                this.EnterStep1_CheckSession();
            }
        }
    }
}
