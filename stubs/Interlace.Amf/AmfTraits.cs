// Small AMF3 codec standing in for the vendored Interlace AMF library: the traits (class alias, kind, sealed member names) of an object.
using System.Collections.Generic;

namespace Interlace.Amf
{
    public class AmfTraits
    {
        public AmfTraits(string className, AmfTraitsKind kind, IList<string> memberNames)
        {
            ClassName = className ?? "";
            Kind = kind;
            MemberNames = memberNames ?? new string[0];
        }

        /// <summary>The class alias; "" for an anonymous object.</summary>
        public string ClassName { get; }
        public AmfTraitsKind Kind { get; }
        /// <summary>The sealed members, in the order their values are encoded.</summary>
        public IList<string> MemberNames { get; }

        internal string Key
        {
            get { return ClassName + "\0" + (int)Kind + "\0" + string.Join("\0", MemberNames); }
        }
    }
}
