using System;
using Interlace.Amf;

namespace TelnoFen.MagicCraft.Infrastructure
{
    /// <summary>
    /// A server reply handed on as it came.
    /// </summary>
    public class AmfObjectEventArgs : EventArgs
    {
        public AmfObject amfObject;

        public AmfObjectEventArgs(AmfObject amfObject)
        {
            this.amfObject = amfObject;
        }
    }
}
