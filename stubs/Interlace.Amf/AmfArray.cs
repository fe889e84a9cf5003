// Small AMF3 codec standing in for the vendored Interlace AMF library: an array (dense part and associative part).
using System.Collections.Generic;

namespace Interlace.Amf
{
    public class AmfArray
    {
        public IList<object> DenseElements { get; } = new List<object>();

        public IDictionary<string, object> AssociativeElements { get; } = new Dictionary<string, object>();
    }
}
