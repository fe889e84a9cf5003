// Small AMF3 codec standing in for the vendored Interlace AMF library: the error for data it cannot read or write.
using System;

namespace Interlace.Amf
{
    public class AmfException : Exception
    {
        public AmfException(string message) : base(message) { }
    }
}
