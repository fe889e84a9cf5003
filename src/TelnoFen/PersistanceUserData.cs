using System;

namespace TelnoFen
{
    /// <summary>
    /// The player's saved login and session: what a later start needs to restore the session.
    /// </summary>
    [Serializable]
    public class PersistanceUserData
    {
        public string login = string.Empty;
        public string password = string.Empty;
        public string userId = string.Empty;
        public string sesstionId = string.Empty;
        public string realmId = string.Empty;
        public string persId = string.Empty;
        public bool remember;
        public bool guestUser;
        public bool guestPers;
    }
}
