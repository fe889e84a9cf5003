using System;

namespace TelnoFen.MagicCraft.Authorization
{
    /// <summary>
    /// The block of the auth window that was clicked or submitted.
    /// </summary>
    public class WindowAuthViewEventArgs : EventArgs
    {
        public AuthBlockType authBlockType;

        public WindowAuthViewEventArgs(AuthBlockType authBlockType)
        {
            this.authBlockType = authBlockType;
        }
    }
}
