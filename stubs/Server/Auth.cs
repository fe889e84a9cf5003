// Stand-in for the game's backend (deploy/auth/realm servers): the auth and realm commands.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Interlace.Amf;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Authorization;

namespace BackendStandIn
{
    /// <summary>
    /// registration_guest, login, email_confirm (a guest becomes an e-mail account), ping, servers,
    /// server_enter, pers_create, pers_enter, set_name, set_skin. Bad input answers with the
    /// ERR_INPUT_* statuses, a wrong login with ERR_SESSION_MISMATCH, an unknown sid with
    /// ERR_SESSION_EXPIRED.
    /// </summary>
    public static class Auth
    {
        static readonly Regex email_ = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        [Startup]
        static void ReadRealms(Backend backend)
        {
            backend.State.ReadRealms(Path.Combine(backend.State.DataFolder, "realms.json"));
        }

        [Command(AuthServerCommands.REGISTRATION_GUEST)]
        static void RegistrationGuest(Command c)
        {
            string email = "guest" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@guest.local";
            User user = c.State.AddUser(email, Guid.NewGuid().ToString("N").Substring(0, 10), true);
            c[AuthServerKeys.USER_ID] = user.userId;
            c[AuthServerKeys.EMAIL] = user.email;
            c[AuthServerKeys.PASSWORD] = user.passwd;
            c[AuthServerKeys.SESSION_ID] = c.State.OpenSession(user).sid;
        }

        [Command(AuthServerCommands.LOGIN)]
        static void Login(Command c)
        {
            if (!c.State.Users.TryGetValue(c.Get<string>(AuthServerKeys.EMAIL) ?? string.Empty, out User user) || user.passwd != c.Get<string>(AuthServerKeys.PASSWORD))
                throw new CommandException(AuthServerStatus.ERR_SESSION_MISMATCH, "Wrong e-mail or password");
            c[AuthServerKeys.USER_ID] = user.userId;
            c[AuthServerKeys.SESSION_ID] = c.State.OpenSession(user).sid;
        }

        [Command(AuthServerCommands.EMAIL_CONFIRM)]
        static void EmailConfirm(Command c)
        {
            User user = c.State.SessionOf(c).user;
            string email = c.Get<string>(AuthServerKeys.EMAIL) ?? string.Empty;
            string passwd = c.Get<string>(AuthServerKeys.PASSWORD) ?? string.Empty;
            if (email.Length < 5 || email.Length > 64)
                throw new CommandException(AuthServerStatus.ERR_INPUT_EMAIL_LENGTH, "E-mail length");
            if (!email_.IsMatch(email))
                throw new CommandException(AuthServerStatus.ERR_INPUT_EMAIL_FORMAT, "E-mail format");
            if (c.State.Users.TryGetValue(email, out User owner) && owner != user)
                throw new CommandException(AuthServerStatus.ERR_INPUT_EMAIL_UNIQUE, "E-mail taken");
            if (passwd.Length < 6 || passwd.Length > 32)
                throw new CommandException(AuthServerStatus.ERR_INPUT_PASSWD_LENGTH, "Password length");
            c.State.Users.Remove(user.email);
            user.email = email;
            user.passwd = passwd;
            user.guest = false;
            c.State.Users[email] = user;
        }

        [Command(AuthServerCommands.PING)]
        static void Ping(Command c)
        {
            c.State.SessionOf(c);
        }

        [Command(AuthServerCommands.SERVERS)]
        static void Servers(Command c)
        {
            User user = c.State.SessionOf(c).user;
            c[AuthServerKeys.SERVER_LIST] = Inventory.Rows(c.State.Realms.Select(realm => Inventory.Row(
                (AuthServerKeys.ID, realm.id), (AuthServerKeys.NAME, realm.name), (AuthServerKeys.LOCATION, realm.location))));
            c[AuthServerKeys.PERS_LIST] = Inventory.Rows(c.State.Characters.Values.Where(p => p.userId == user.userId).Select(character => Inventory.Row(
                (AuthServerKeys.SERVER_ID, character.realmId), (AuthServerKeys.PERS_ID, character.persId), (AuthServerKeys.NAME, character.name))));
        }

        [Command(AuthServerCommands.SERVER_ENTER)]
        static void ServerEnter(Command c)
        {
            Session session = c.State.SessionOf(c);
            Realm realm = c.State.Realms.FirstOrDefault(r => r.id == c.Get<string>(AuthServerKeys.SERVER_ID));
            if (realm == null)
                throw new CommandException(AuthServerStatus.ERR_SESSION_MISMATCH, "Unknown realm");
            session.realm = realm;
            session.character = null;
            c[AuthServerKeys.URL] = c.Backend.Url + "realm/" + realm.id;
            if (c.State.ChatUrl != null)
                c[AuthServerKeys.CHAT_URL] = c.State.ChatUrl;
        }

        [Command(AuthServerCommands.PERS_CREATE)]
        static void PersCreate(Command c)
        {
            Session session = c.State.SessionOf(c);
            if (session.realm == null)
                throw new CommandException(AuthServerStatus.ERR_SESSION_MISMATCH, "No realm entered");
            string name = c.Get<string>(AuthServerKeys.NAME) ?? string.Empty;
            if (name.Length > 0)
                CheckName(name);
            c[AuthServerKeys.PERS_ID] = c.State.AddCharacter(session.user, session.realm, name).persId;
        }

        [Command(AuthServerCommands.PERS_ENTER)]
        static void PersEnter(Command c)
        {
            Session session = c.State.SessionOf(c);
            if (!c.State.Characters.TryGetValue(c.Get<string>(AuthServerKeys.PERS_ID) ?? string.Empty, out Character character)
                || character.userId != session.user.userId || session.realm == null || character.realmId != session.realm.id)
                throw new CommandException(AuthServerStatus.ERR_SESSION_MISMATCH, "No such character on this realm");
            session.character = character;
        }

        [Command(AuthServerCommands.SET_NAME)]
        static void SetName(Command c)
        {
            Character character = c.State.CharacterOf(c);
            string name = c.Get<string>(AuthServerKeys.NAME) ?? string.Empty;
            CheckName(name);
            character.name = name;
        }

        [Command(AuthServerCommands.SET_SKIN)]
        static void SetSkin(Command c)
        {
            c.State.CharacterOf(c).skinId = c.Get<int>(AuthServerKeys.SKIN_ID);
        }

        static void CheckName(string name)
        {
            if (name.Trim().Length < 3 || name.Length > 16)
                throw new CommandException(AuthServerStatus.ERR_INPUT_NAME_LENGTH, "Name length");
        }
    }
}
