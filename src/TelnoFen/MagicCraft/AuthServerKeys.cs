/*
 * Holds the parameter and reply key names of the auth server protocol: the command key,
 * credentials, platform, session id, signature and timestamp, the status and error fields, and the
 * ids, names and addresses in the server and pers lists. Each is a const string, so its value is
 * inlined at compile time into code that reads it, and a change needs those callers rebuilt.
 */
namespace TelnoFen.MagicCraft
{
    public class AuthServerKeys
    {
        public const string COMMAND = "cmd";
        public const string EMAIL = "email";
        public const string PASSWORD = "passwd";
        public const string PLATFORM = "pf";
        public const string SECRET = "YOUR_SECRET";
        public const string SESSION_ID = "sid";
        public const string SIGNATURE = "sig";
        public const string STATUS = "status";
        public const string ERROR = "error";
        public const string TIMESTAMP = "ts";
        public const string USER_ID = "user_id";
        public const string SERVER_LIST = "server_list";
        public const string PERS_LIST = "pers_list";
        public const string ID = "id";
        public const string NAME = "name";
        public const string LOCATION = "location";
        public const string LOCALE = "locale";
        public const string SERVER_ID = "server_id";
        public const string PERS_ID = "pers_id";
        public const string URL = "url";
        public const string CHAT_URL = "chat_url";
        public const string PVP_INFO = "pvp_info";
        public const string SKIN_ID = "skin_id";
    }
}
