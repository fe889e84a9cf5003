/*
 * Drives content loading on a Unity-thread task queue. Load queues a text load of versions.info
 * followed by LoadContent. LoadContent checks this platform's build against the listed builds,
 * then queues the AMF3 deploy package for the chosen language and bundle type. HandleAmfLoaded
 * hands that package to a new ContentMap and raises Loaded. deployVersionFile_ doubles as the
 * already-loaded flag, so a second Load only reports again until Clear resets it. ChangeLanguage
 * flips the saved language and offers a restart into the Enter state.
 */
using TelnoFen.Infrastructure;
using TelnoFen.Infrastructure.FileSystem;
using TelnoFen.MagicCraft.GameStates;
using System;
using UnityEngine;

namespace TelnoFen.MagicCraft.Content
{
    public class ContentManager : Singleton
    {
        public event EventHandler<EventArgs> Loaded;

        public static bool Obsolete { get; private set; }
        public static string PlatformUrl { get; private set; }

        public override bool AllowReinitialization => true;

        private QueueManager queueManager_;
        private FilesManager filesManager_;

        private TaskQueue queue_;
        private FileHolder deployVersionFile_;
        private FileHolder settingsVersionFile_;

		private PersistanceUserSettings settings_;

        public override void Init()
        {
            SingletonManager.Get(out queueManager_);
            SingletonManager.Get(out filesManager_);
			PersistanceManager.Get(out settings_);
		}

        public void Clear()
        {
            deployVersionFile_ = null;
        }

        public void Load()
        {
            // A null deploy file means nothing has been fetched yet, or Clear ran since. Otherwise
            // the earlier load is reported again without fetching anything.
            if (deployVersionFile_ == null)
            {
                queue_ = queueManager_.AddUnityThreadQueue();
                deployVersionFile_ = filesManager_.AddLoadTextTask("versions.info", queue_, true);
                // Queued on the same queue after the text load, so LoadContent runs once
                // deployVersionFile_.loadedText is available.
                queueManager_.AddTask(LoadContent, queue_);
            }
            else
                Report();
        }

        [Serializable]
        public class PlatformInfo
        {
            public string pf;
            public string build;
            public string url;
        }

        [Serializable]
        public class VersionInfo
        {
            public PlatformInfo[] builds;
            public string deploy;
        }

        private void LoadContent()
        {
            var v = JsonUtility.FromJson<VersionInfo>(deployVersionFile_.loadedText);
            Log.Temp(v);

            // Obsolete and PlatformUrl are only ever set here and never cleared. If several
            // entries match this platform, the last one's url wins.
            foreach (var b in v.builds)
                if (b.pf == CompileConstants.PLATFORM && !VersionUtil.Compare(DataStorage.version, b.build))
                {
                    Obsolete = true;
                    PlatformUrl = b.url;
                }

            string deploy = v.deploy;
			
			if (String.IsNullOrEmpty(settings_.lang))
				settings_.lang = Localisations.lang;

			string lang = settings_.lang;
			string bundle_type = CompileConstants.BUNDLE_TYPE;
            
			Log.Info("Conent Version: {0}", deploy);
            // Example: deploy "7", lang "en" and bundle type "hd" give
            // deploy/7/deploy_7_en_hd.amf3, with the deploy value used for both the folder and the
            // name.
            string filename = string.Format("deploy/{0}/deploy_{0}_{1}_{2}.amf3", deploy, lang, bundle_type);

            settingsVersionFile_ = filesManager_.AddLoadAmfArrayTask(filename, queue_, true, true);
            queueManager_.AddTask(HandleAmfLoaded, queue_);
        }

        private void HandleAmfLoaded()
        {
            var map = new ContentMap();
            map.SetValues(settingsVersionFile_.loadedAmfArray.AssociativeElements);

            Report();
        }

        private void Report()
        {
            // Loaded is raised synchronously on the calling thread. With no subscriber, the load
            // only produces an error log line.
            if (Loaded == null)
                Log.Error("Content Loaded but nobody cares!");
            else
                Loaded(this, new EventArgs());
        }

        internal void ChangeLanguage()
        {
			// Toggles between ru and en; any other stored value becomes ru. The choice is saved
			// before the dialogue appears, so it persists even if the player cancels.
			settings_.lang = settings_.lang == "ru" ? "en" : "ru";
			PersistanceManager.Save(settings_);

			LoadingScreenManager loadingScreenManager = SingletonManager.Get<LoadingScreenManager>();
            loadingScreenManager.ShowDialogueMessage(Localisations.Get("UI_InGameMenu_ApplyChangersAndRestart"), Restart, "ok", "cancel");
        }

        private void Restart()
        {
            GameStateSwitcher.LoadGameStateAsync(GameStateType.Enter);
        }

    }
}
