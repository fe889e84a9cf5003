namespace TelnoFen.Server.Input
{
    /// <summary>
    /// Errors that have a localized text ("Error_" + name). The ERR_INPUT_* values are the
    /// statuses the auth server answers with (AuthServerStatus), so a server status maps onto them.
    /// </summary>
    public enum ErrorCode
    {
        DownloadFile = 1,
        SkinNotSelected = 2,
        GuestSessionRestore = 3,
        ERR_INPUT_EMAIL_LENGTH = 501,
        ERR_INPUT_EMAIL_FORMAT = 502,
        ERR_INPUT_EMAIL_UNIQUE = 503,
        ERR_INPUT_PASSWD_LENGTH = 504,
        ERR_INPUT_NAME_LENGTH = 505,
    }
}
