// Small AMF3 codec standing in for the vendored Interlace AMF library: an object and its members.
using System.Collections.Generic;

namespace Interlace.Amf
{
    public class AmfObject
    {
        public AmfObject(AmfTraits traits = null)
        {
            Traits = traits;
        }

        /// <summary>Null means an anonymous dynamic object.</summary>
        public AmfTraits Traits { get; set; }

        /// <summary>Sealed and dynamic members together, by name.</summary>
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
    }
}
