/*
 * Holds the login session: the server-issued user and session ids in Data, the realm list, the
 * chosen realm and character, and luaServer, the url used after entering a realm. The Send and
 * Pers methods build requests through HttpService, and the Read methods parse the matching task
 * results into this state. The steps depend on each other: ServerEnter by id needs ReadServers to
 * have filled ServersInfo, and ReadServerEnter writes into the realm that ServerEnter stored. Ids
 * are mirrored into PersistanceUserData and saved when remember is set or forced.
 */
using System;
using System.Collections.Generic;
using Interlace.Amf;
using TelnoFen.MagicCraft.Authorization;
using TelnoFen.Utils;
using UnityEngine;

namespace TelnoFen.MagicCraft
{
    public class SessionManager : Singleton
    {
        /// <summary>
        /// Raised only from SetSesstionRealm, and only when remember is on.
        /// </summary>
        public event EventHandler<SessionEventArgs> HandlServerEnter;

        public CharacterData character { get; private set; }
        public StringDic Data { get; private set; }
        public string luaServer { get; private set; }
        public RealmData realm { get; private set; }
        public ServerInfo ServersInfo { get; private set; }

        /// <summary>
        /// Looked up from SingletonManager on every access instead of being cached.
        /// </summary>
        protected HttpService HttpService { get { return SingletonManager.Get<HttpService>(); } }

        public PersistanceUserData persistanceUserData { get; private set; }

        /// <summary>
        /// Resets the server list, the url and the ids in Data, but keeps character, realm and
        /// persisted data. Init creates Data before calling it, because Clear on a null Data would
        /// throw.
        /// </summary>
        public virtual void ClearSesstion()
        {
            ServersInfo = null;
            luaServer = ServerConfig.AUTH_URL;
            
            Data.Clear();
        }

        public HttpCommandTask GetServers()
        {
            return HttpService.Send("servers");
        }

        public override void Init()
        {
            PersistanceManager.Get(out PersistanceUserData persistanceUserData);
            this.persistanceUserData = persistanceUserData;

            Data = new StringDic();

            ClearSesstion();
        }

        public bool ReadGuestRegistration(HttpCommandTask task)
        {
            // All four fields must be present. The account is then marked as guest, its generated
            // credentials are stored, and remember is forced so that SetSesstionUser saves them.
            if (task.success
                && AmfHelper.TryGet(task.responseAmf, "user_id", out int userId)
                && AmfHelper.TryGet(task.responseAmf, "email", out string email)
                && AmfHelper.TryGet(task.responseAmf, "passwd", out string password)
                && AmfHelper.TryGet(task.responseAmf, "sid", out string sid))
            {
                persistanceUserData.guestUser = true;
                persistanceUserData.guestPers = true;
                persistanceUserData.login = email;
                persistanceUserData.password = password;
                persistanceUserData.remember = true;
                SetSesstionUser(userId, sid, true);
                return true;
            }
            return false;
        }

        public bool ReadLogin(HttpCommandTask task)
        {
            if (task.success
                && AmfHelper.TryGet(task.responseAmf, "user_id", out int userId)
                && AmfHelper.TryGet(task.responseAmf, "sid", out string sid))
            {
                // Unlike guest registration, this saves the ids only if remember was already on.
                SetSesstionUser(userId, sid);
                return true;
            }
            return false;
        }

        public bool ReadServerEnter(HttpCommandTask task)
        {
            if (task.success
                && AmfHelper.TryGet(task.responseAmf, "url", out realm.url))
            {
                luaServer = realm.url;
                // chat_url is optional, and ChatManager receives whatever the lookup produced,
                // even when the key is missing.
                AmfHelper.TryGet(task.responseAmf, "chat_url", out string chatURL);
                if (SingletonManager.TryGet(out Network.Chat.ChatManager manager))
                    manager.SetChatURL(chatURL);
                Log.Temp("luaServer", luaServer, "chatURL", chatURL);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does not check task.success; the character name comes from the caller, not from the
        /// response.
        /// </summary>
        public CharacterData ReadPres(HttpCommandTask task, string name)
        {
            Log.Info("ReadPres called!");
            if (AmfHelper.TryGet(task.responseAmf, "pers_id", out string characterId))
            {
                return new CharacterData { characterId = characterId, name = name };
            }
            return null;
        }

        public bool ReadServers(HttpCommandTask task)
        {
            // ServersInfo is replaced before parsing, so a failed read leaves an empty ServersInfo
            // rather than null, and ServerEnter by id then returns null.
            ServersInfo = new ServerInfo();

            if (task.responseAmf == null)
            {
                Log.Warning("task.responseAmf is null");
            }

            AmfHelper.TryGet(task.responseAmf, "server_list", out AmfArray servList);
            AmfHelper.TryGet(task.responseAmf, "pers_list", out AmfArray persList);
            if (servList == null || persList == null)
                return false;

            foreach (AmfObject item in servList.DenseElements)
            {
                RealmData realm = new RealmData();

                AmfHelper.TryGet(item, "location", out realm.location);
                AmfHelper.TryGet(item, "id", out realm.id);
                AmfHelper.TryGet(item, "name", out realm.name);

                Log.Info("read Realm {0}", item.Properties.ArrayToString(", "));

                ServersInfo.realms.Add(realm.id, realm);
            }

            foreach (AmfObject item in persList.DenseElements)
            {
                CharacterData character = new CharacterData();
                AmfHelper.TryGet(item, "server_id", out character.realmId);
                AmfHelper.TryGet(item, "pers_id", out character.characterId);
                AmfHelper.TryGet(item, "name", out character.name);

                Log.Info("read Character {0}", item.Properties.ArrayToString(", "));

                ServersInfo.characters.Add(character.characterId, character);
                // Relies on server_list having been read first, so the character's server_id is
                // already a key in realms.
                ServersInfo.realms[character.realmId].AddCharacter(character);
            }

            return true;
        }

        /// <summary>
        /// Always sent to the auth url, with the command chosen by the caller and the locale added
        /// only on request.
        /// </summary>
        public HttpCommandTask SendLogin(string login, string password, string command,  bool addLocale)
        {
            var request = HttpService.BuildRequest(command);
            if (addLocale)
                AddLocale(request);
            request["email"] = login;
            request["passwd"] = password;
            request["pf"] = CompileConstants.PLATFORM;

            return HttpService.Send(request, ServerConfig.AUTH_URL);
        }

        public HttpCommandTask SendRegistrationGuest()
        {
            var request = HttpService.BuildRequest("registration_guest");
            AddLocale(request);
            request["pf"] = CompileConstants.PLATFORM;

            return HttpService.Send(request, ServerConfig.AUTH_URL);
        }

        /// <summary>
        /// Returns null when no server list has been read or the id is unknown.
        /// </summary>
        public HttpCommandTask ServerEnter(string realmId)
        {
            if (ServersInfo != null)
            {
                if (ServersInfo.realms.TryGetValue(realmId, out RealmData realm))
                {
                    return ServerEnter(realm);
                }
            }

            return null;
        }

        public HttpCommandTask ServerEnter(RealmData realm)
        {
            // The realm is recorded before the request is sent, so that ReadServerEnter can fill
            // its url from the reply.
            SetSesstionRealm(realm);

            var request = HttpService.BuildRequest("server_enter");
            request["server_id"] = realm.id;

            return HttpService.Send(request);
        }

        internal void DeleteSesstion()
        {
            ClearSesstion();

            // Replaces the saved data with a fresh, empty record, which discards stored
            // credentials and ids.
            persistanceUserData = new PersistanceUserData();
            PersistanceManager.Save(persistanceUserData);
        }

        internal HttpCommandTask PersCreate(string characterName)
        {
            var request = HttpService.BuildRequest("pers_create");
            // A null name leaves the key out of the request.
            if (characterName != null)
                request["name"] = characterName;

            return HttpService.Send(request);
        }

        internal HttpCommandTask PersEnter(CharacterData character)
        {
            Log.Temp("PersEnter");
            SetSesstionPers(character);

            return HttpService.Send("pers_enter");
        }

        internal HttpCommandTask SetPersName(string characterName)
        {
            // The local name changes at once, before the server has answered.
            character.name = characterName;

            var request = HttpService.BuildRequest("set_name");
            request["name"] = characterName;

            return HttpService.Send(request);
        }

        internal HttpCommandTask SetSkin(int skinId)
        {
            var request = HttpService.BuildRequest("set_skin");
            request["skin_id"] = skinId;

            return HttpService.Send(request);
        }

        public void SetSesstionUser(int userId, string sessionId, bool forceRemember = false)
        {
            Data["user_id"] = userId;
            Data["sid"] = sessionId;
            if ((forceRemember || persistanceUserData.remember))
            {
                // The user id is stored as a string in the persisted record.
                persistanceUserData.userId = userId.ToString();
                persistanceUserData.sesstionId = sessionId;
                PersistanceManager.Save(persistanceUserData);
            }
        }

        void AddLocale(StringDic data)
        {
            // Russian system language maps to ru_RU; every other language maps to en_US.
            data["locale"] = Application.systemLanguage == SystemLanguage.Russian ? "ru_RU" : "en_US";
        }

        void SetSesstionPers(CharacterData character)
        {
            this.character = character;
            Data["pers_id"] = character.characterId;
            // A character without a name counts as a guest character; ChatManager.TryConnect
            // likewise skips nameless characters.
            persistanceUserData.guestPers = string.IsNullOrEmpty(character.name);
            if (persistanceUserData.remember)
            {
                persistanceUserData.persId = character.characterId;
            }
            // Saved even when remember is off, so the guest flag is always persisted.
            PersistanceManager.Save(persistanceUserData);
            
        }

        void SetSesstionRealm(RealmData realm)
        {
            this.realm = realm;
            if (persistanceUserData.remember)
            {
                persistanceUserData.realmId = realm.id;
                PersistanceManager.Save(persistanceUserData);
                if (HandlServerEnter != null)
                    HandlServerEnter(this, new SessionEventArgs(realm));
            }
        }
    }
}
