/*
 * Event arguments carrying the realm a session event concerns, stored as given.
 */
using TelnoFen.MagicCraft.Authorization;
using System;
using Interlace.Amf;

namespace TelnoFen.MagicCraft
{
    public class SessionEventArgs : EventArgs
    {
        public RealmData realm;
        public SessionEventArgs(RealmData Realm)
        {
            realm = Realm;
        }
    }
}
