using System;
using System.Collections.Generic;
using System.Globalization;
using Interlace.Amf;

namespace TelnoFen
{
    /// <summary>
    /// The game's glue to the AMF3 codec: objects from request fields, bytes to objects and back,
    /// and typed reads of members.
    /// </summary>
    public static class AmfHelper
    {
        public static AmfObject CreateAmfObject(StringDic data)
        {
            var amf = new AmfObject();
            foreach (var pair in data)
                amf.Properties[pair.Key] = pair.Value;
            return amf;
        }

        public static byte[] Write(AmfObject amf)
        {
            return AmfWriter.Serialize(amf);
        }

        /// <summary>Null when the bytes hold another kind of value.</summary>
        public static AmfObject ReadObject(byte[] data)
        {
            return AmfReader.Deserialize(data) as AmfObject;
        }

        /// <summary>Null when the bytes hold another kind of value.</summary>
        public static AmfArray ReadArray(byte[] data)
        {
            return AmfReader.Deserialize(data) as AmfArray;
        }

        /// <summary>
        /// False, and value left at its default, when amf is null, the member is missing or null,
        /// or its value neither is a T nor converts to one (numbers and strings convert, invariant).
        /// </summary>
        public static bool TryGet<T>(AmfObject amf, string key, out T value)
        {
            object raw;
            if (amf != null && amf.Properties.TryGetValue(key, out raw))
            {
                if (raw is T)
                {
                    value = (T)raw;
                    return true;
                }
                if (raw is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
                {
                    try
                    {
                        value = (T)Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture);
                        return true;
                    }
                    catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                    {
                    }
                }
            }
            value = default(T);
            return false;
        }
    }
}
