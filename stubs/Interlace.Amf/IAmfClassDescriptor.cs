// A file of the vendored Interlace AMF library, kept as the game had it; the rest of this folder stands in for the library.
using System;
using System.Collections.Generic;

namespace Interlace.Amf
{
    /// <summary>
    /// Implicit values 0, 1, 2 in declaration order.
    /// </summary>
    public enum AmfTraitsKind
    {
        Static,
        Dynamic,
        Externalizable
    }

    /// <summary>
    /// Maps a class to and from its AMF form under Alias.
    /// </summary>
    public interface IAmfClassDescriptor
    {
        string Alias { get; }

        /// <summary>
        /// Splits value into traits, static members and dynamic members; all three are out
        /// parameters and must be set.
        /// </summary>
        void SerializeObject(object    value,                                     // the object
                             out       AmfTraits               traits,            // the trait
                             out       IDictionary<string, Object> staticMembers, // static values
                             out       IDictionary<string, Object> dynamicMembers // dynamic values
                            );
        /// <summary>
        /// Creates the target from traits before members are read.
        /// </summary>
        object BeginDeserialization(AmfTraits traits);
        /// <summary>
        /// Fills deserializingTo, the object returned by BeginDeserialization, with the decoded
        /// members.
        /// </summary>
        void   EndDeserialization(AmfTraits traits, object deserializingTo, IDictionary<string, Object> staticMembers, IDictionary<string, Object> dynamicMembers);
    }
}
