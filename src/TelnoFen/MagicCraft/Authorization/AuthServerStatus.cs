/*
 * Status codes for auth server replies: SUCCESS is 0, the ERR_INPUT codes run from 501 to 505, the
 * project and session codes from 600 to 603, and WWW_ERROR sits outside both ranges.
 */
namespace TelnoFen.MagicCraft.Authorization
{
    public class AuthServerStatus
    {
        public const int SUCCESS = 0;
        public const int ERR_INPUT_EMAIL_LENGTH = 501;
        public const int ERR_INPUT_EMAIL_FORMAT = 502;
        public const int ERR_INPUT_EMAIL_UNIQUE = 503;
        public const int ERR_INPUT_PASSWD_LENGTH = 504;
        public const int ERR_INPUT_NAME_LENGTH = 505;
        public const int ERR_PROJECT_MAINTENANCE = 600;
        public const int ERR_SESSION_EXPIRED = 601;
        public const int ERR_SESSION_MISMATCH = 602;
        public const int ERR_USER_BLOCKED = 603;
        public const int WWW_ERROR = 100500;
    }
}
