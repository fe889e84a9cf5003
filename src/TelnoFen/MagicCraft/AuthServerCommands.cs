/*
 * Holds the command names for the auth server; AuthWindowModel sends LOGIN when signing in and
 * EMAIL_CONFIRM when registering, both through SessionManager.SendLogin. Being const, each value
 * is compiled into its callers, so changing one needs them rebuilt.
 */
namespace TelnoFen.MagicCraft
{
    public class AuthServerCommands
    {
        public const string EMAIL_CONFIRM = "email_confirm";
        public const string LOGIN = "login";
        public const string PERS_CREATE = "pers_create";
        public const string PERS_ENTER = "pers_enter";
        public const string PERS_LIST = "pers_list";
        public const string PING = "ping";
        public const string REGISTRATION = "registration";
        public const string REGISTRATION_GUEST = "registration_guest";
        public const string SERVER_ENTER = "server_enter";
        public const string SERVERS = "servers";
        public const string SET_NAME = "set_name";
        public const string SET_SKIN = "set_skin";
    }
}
