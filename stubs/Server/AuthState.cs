// Stand-in for the game's backend (deploy/auth/realm servers): users, guests, sessions, realms and characters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Authorization;

namespace BackendStandIn
{
    public class User
    {
        public int userId;
        public string email;
        public string passwd;
        public bool guest;
    }

    /// <summary>A realm of the server list; its url is this backend's realm/&lt;id&gt;.</summary>
    public class Realm
    {
        public string id;
        public string name;
        public string location;
    }

    public class Character
    {
        public string persId;
        public int userId;
        public string realmId;
        public string name = string.Empty;
        public int skinId;
    }

    /// <summary>A sid: its user, and the realm and character entered under it.</summary>
    public class Session
    {
        public string sid;
        public User user;
        public Realm realm;
        public Character character;
    }

    /// <summary>
    /// The auth and realm part: users by e-mail, sessions by sid (a login replaces the user's
    /// earlier sid), the realms (data/realms.json) and the characters by pers id.
    /// </summary>
    public partial class ServerState
    {
        public readonly Dictionary<string, User> Users = new Dictionary<string, User>();
        public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        public readonly List<Realm> Realms = new List<Realm>();
        public readonly Dictionary<string, Character> Characters = new Dictionary<string, Character>();

        /// <summary>Sent as chat_url by server_enter when set (by the chat part).</summary>
        public string ChatUrl;

        int nextUserId_ = 1000;
        int nextPersId_ = 1;

        public User AddUser(string email, string passwd, bool guest)
        {
            var user = new User { userId = nextUserId_++, email = email, passwd = passwd, guest = guest };
            Users[email] = user;
            return user;
        }

        /// <summary>A new sid for the user; the user's earlier sids end.</summary>
        public Session OpenSession(User user)
        {
            foreach (string old in Sessions.Where(s => s.Value.user == user).Select(s => s.Key).ToList())
                Sessions.Remove(old);
            var session = new Session { sid = Guid.NewGuid().ToString("N"), user = user };
            Sessions[session.sid] = session;
            return session;
        }

        public Character AddCharacter(User user, Realm realm, string name)
        {
            var character = new Character { persId = "p" + nextPersId_++, userId = user.userId, realmId = realm.id, name = name };
            Characters[character.persId] = character;
            return character;
        }

        /// <summary>
        /// The session the request's sid names: an unknown sid is ERR_SESSION_EXPIRED, a user_id
        /// of another user ERR_SESSION_MISMATCH.
        /// </summary>
        public Session SessionOf(Command c)
        {
            if (!Sessions.TryGetValue(c.Get<string>(AuthServerKeys.SESSION_ID) ?? string.Empty, out Session session))
                throw new CommandException(AuthServerStatus.ERR_SESSION_EXPIRED, "Session expired");
            if (c.Get<int>(AuthServerKeys.USER_ID) != session.user.userId)
                throw new CommandException(AuthServerStatus.ERR_SESSION_MISMATCH, "Session of another user");
            return session;
        }

        /// <summary>The session's entered character (ERR_SESSION_MISMATCH if none is entered).</summary>
        public Character CharacterOf(Command c)
        {
            return SessionOf(c).character ?? throw new CommandException(AuthServerStatus.ERR_SESSION_MISMATCH, "No character entered");
        }

        internal void ReadRealms(string file)
        {
            foreach (JsonNode realm in JsonNode.Parse(File.ReadAllText(file)).AsArray())
                Realms.Add(new Realm { id = (string)realm["id"], name = (string)realm["name"], location = (string)realm["location"] });
        }
    }
}
