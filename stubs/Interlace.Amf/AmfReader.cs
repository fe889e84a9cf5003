// Small AMF3 codec standing in for the vendored Interlace AMF library: reads AMF3 values with string, object and traits references.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Interlace.Amf
{
    /// <summary>
    /// Objects come back as AmfObject, arrays as AmfArray, integers as int, numbers as double,
    /// dates as UTC DateTime, byte arrays as byte[], undefined and null as null.
    /// </summary>
    public class AmfReader
    {
        readonly Stream stream_;
        readonly List<string> strings_ = new List<string>();
        readonly List<object> objects_ = new List<object>();
        readonly List<AmfTraits> traits_ = new List<AmfTraits>();

        public AmfReader(Stream stream)
        {
            stream_ = stream;
        }

        /// <summary>Reads the one value that makes up the whole of data.</summary>
        public static object Deserialize(byte[] data)
        {
            return new AmfReader(new MemoryStream(data, false)).Read();
        }

        public object Read()
        {
            var marker = (AmfMarker)ReadByte();
            switch (marker)
            {
                case AmfMarker.Undefined:
                case AmfMarker.Null:
                    return null;
                case AmfMarker.False:
                    return false;
                case AmfMarker.True:
                    return true;
                case AmfMarker.Integer:
                    int i = ReadU29();
                    return (i & 0x10000000) != 0 ? i - 0x20000000 : i;
                case AmfMarker.Double:
                    return ReadDouble();
                case AmfMarker.String:
                    return ReadString();
                case AmfMarker.Array:
                    return ReadArray();
                case AmfMarker.Object:
                    return ReadObject();
                case AmfMarker.Date:
                case AmfMarker.ByteArray:
                    int header = ReadU29();
                    if ((header & 1) == 0)
                        return Reference(objects_, header >> 1);
                    object value = marker == AmfMarker.Date ? DateTime.UnixEpoch.AddMilliseconds(ReadDouble()) : ReadBytes(header >> 1);
                    objects_.Add(value);
                    return value;
                default:
                    throw new AmfException("Unsupported AMF3 marker 0x" + ((byte)marker).ToString("x2"));
            }
        }

        string ReadString()
        {
            int header = ReadU29();
            if ((header & 1) == 0)
                return (string)Reference(strings_, header >> 1);
            int length = header >> 1;
            if (length == 0)
                return "";
            var s = Encoding.UTF8.GetString(ReadBytes(length));
            strings_.Add(s);
            return s;
        }

        object ReadArray()
        {
            int header = ReadU29();
            if ((header & 1) == 0)
                return Reference(objects_, header >> 1);
            var array = new AmfArray();
            objects_.Add(array);
            for (var key = ReadString(); key != ""; key = ReadString())
                array.AssociativeElements[key] = Read();
            for (int n = header >> 1; n > 0; n--)
                array.DenseElements.Add(Read());
            return array;
        }

        object ReadObject()
        {
            int header = ReadU29();
            if ((header & 1) == 0)
                return Reference(objects_, header >> 1);
            AmfTraits traits;
            if ((header & 2) == 0)
                traits = (AmfTraits)Reference(traits_, header >> 2);
            else if ((header & 4) != 0)
                throw new AmfException("Externalizable AMF3 objects are not supported");
            else
            {
                var className = ReadString();
                var names = new string[header >> 4];
                for (int n = 0; n < names.Length; n++)
                    names[n] = ReadString();
                traits = new AmfTraits(className, (header & 8) != 0 ? AmfTraitsKind.Dynamic : AmfTraitsKind.Static, names);
                traits_.Add(traits);
            }
            var obj = new AmfObject(traits);
            objects_.Add(obj);
            foreach (var name in traits.MemberNames)
                obj.Properties[name] = Read();
            if (traits.Kind == AmfTraitsKind.Dynamic)
            {
                for (var key = ReadString(); key != ""; key = ReadString())
                    obj.Properties[key] = Read();
            }
            return obj;
        }

        static object Reference<T>(List<T> table, int index)
        {
            if (index >= table.Count)
                throw new AmfException("AMF3 reference " + index + " out of range");
            return table[index];
        }

        int ReadU29()
        {
            int value = 0;
            for (int n = 0; n < 3; n++)
            {
                int b = ReadByte();
                value = (value << 7) | (b & 0x7f);
                if ((b & 0x80) == 0)
                    return value;
            }
            return (value << 8) | ReadByte();
        }

        int ReadByte()
        {
            int b = stream_.ReadByte();
            if (b < 0)
                throw new AmfException("Unexpected end of AMF3 data");
            return b;
        }

        double ReadDouble() => BinaryPrimitives.ReadDoubleBigEndian(ReadBytes(8));

        byte[] ReadBytes(int count)
        {
            var bytes = new byte[count];
            stream_.ReadExactly(bytes);
            return bytes;
        }
    }
}
