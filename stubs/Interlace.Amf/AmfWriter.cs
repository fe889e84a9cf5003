// Small AMF3 codec standing in for the vendored Interlace AMF library: writes AMF3 values with string, object and traits references.
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Interlace.Amf
{
    /// <summary>
    /// Whole numbers in the 29-bit range are written as AMF integers, all other numbers as doubles.
    /// A dictionary is written as an anonymous dynamic object, any other list as a dense array.
    /// </summary>
    public class AmfWriter
    {
        readonly Stream stream_;
        readonly Dictionary<string, int> strings_ = new Dictionary<string, int>();
        readonly Dictionary<object, int> objects_ = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
        readonly Dictionary<string, int> traits_ = new Dictionary<string, int>();
        int objectCount_;

        public AmfWriter(Stream stream)
        {
            stream_ = stream;
        }

        public static byte[] Serialize(object value)
        {
            var stream = new MemoryStream();
            new AmfWriter(stream).Write(value);
            return stream.ToArray();
        }

        public void Write(object value)
        {
            switch (value)
            {
                case null:
                    WriteMarker(AmfMarker.Null);
                    break;
                case bool b:
                    WriteMarker(b ? AmfMarker.True : AmfMarker.False);
                    break;
                case int or short or byte or sbyte or ushort or uint or long when Convert.ToInt64(value) is >= -0x10000000 and < 0x10000000:
                    WriteMarker(AmfMarker.Integer);
                    WriteU29(Convert.ToInt32(value) & 0x1FFFFFFF);
                    break;
                case int or uint or long or ulong or double or float or decimal:
                    WriteMarker(AmfMarker.Double);
                    WriteDoubleBytes(Convert.ToDouble(value));
                    break;
                case string s:
                    WriteMarker(AmfMarker.String);
                    WriteString(s);
                    break;
                case DateTime date:
                    WriteMarker(AmfMarker.Date);
                    objectCount_++;
                    WriteU29(1);
                    WriteDoubleBytes((date.ToUniversalTime() - DateTime.UnixEpoch).TotalMilliseconds);
                    break;
                case byte[] bytes:
                    if (WriteReference(AmfMarker.ByteArray, bytes))
                        break;
                    WriteU29(bytes.Length << 1 | 1);
                    stream_.Write(bytes);
                    break;
                case AmfArray array:
                    if (!WriteReference(AmfMarker.Array, array))
                        WriteArray(array.AssociativeElements, array.DenseElements.Count, array.DenseElements);
                    break;
                case AmfObject obj:
                    if (!WriteReference(AmfMarker.Object, obj))
                        WriteObject(obj.Traits, obj.Properties);
                    break;
                case IDictionary dictionary:
                    if (WriteReference(AmfMarker.Object, dictionary))
                        break;
                    var members = new Dictionary<string, object>();
                    foreach (DictionaryEntry entry in dictionary)
                        members[entry.Key.ToString()] = entry.Value;
                    WriteObject(null, members);
                    break;
                case IList list:
                    if (!WriteReference(AmfMarker.Array, list))
                        WriteArray(null, list.Count, list);
                    break;
                default:
                    throw new AmfException("Cannot write " + value.GetType() + " as AMF3");
            }
        }

        void WriteString(string s)
        {
            if (s.Length == 0)
            {
                WriteU29(1);
                return;
            }
            if (strings_.TryGetValue(s, out int index))
            {
                WriteU29(index << 1);
                return;
            }
            strings_[s] = strings_.Count;
            var bytes = Encoding.UTF8.GetBytes(s);
            WriteU29(bytes.Length << 1 | 1);
            stream_.Write(bytes);
        }

        /// <summary>Writes the marker, then a reference if value was written before; else enters it in the table.</summary>
        bool WriteReference(AmfMarker marker, object value)
        {
            WriteMarker(marker);
            if (objects_.TryGetValue(value, out int index))
            {
                WriteU29(index << 1);
                return true;
            }
            objects_[value] = objectCount_++;
            return false;
        }

        void WriteArray(IDictionary<string, object> associative, int count, IEnumerable dense)
        {
            WriteU29(count << 1 | 1);
            if (associative != null)
            {
                foreach (var pair in associative)
                {
                    WriteString(pair.Key);
                    Write(pair.Value);
                }
            }
            WriteU29(1);
            foreach (var item in dense)
                Write(item);
        }

        void WriteObject(AmfTraits traits, IDictionary<string, object> properties)
        {
            traits = traits ?? new AmfTraits("", AmfTraitsKind.Dynamic, null);
            if (traits.Kind == AmfTraitsKind.Externalizable)
                throw new AmfException("Externalizable AMF3 objects are not supported");
            var key = traits.Key;
            if (traits_.TryGetValue(key, out int index))
                WriteU29(index << 2 | 1);
            else
            {
                traits_[key] = traits_.Count;
                WriteU29(traits.MemberNames.Count << 4 | (traits.Kind == AmfTraitsKind.Dynamic ? 8 : 0) | 3);
                WriteString(traits.ClassName);
                foreach (var name in traits.MemberNames)
                    WriteString(name);
            }
            foreach (var name in traits.MemberNames)
                Write(properties.TryGetValue(name, out var value) ? value : null);
            if (traits.Kind != AmfTraitsKind.Dynamic)
                return;
            foreach (var pair in properties)
            {
                if (traits.MemberNames.Contains(pair.Key))
                    continue;
                WriteString(pair.Key);
                Write(pair.Value);
            }
            WriteU29(1);
        }

        void WriteMarker(AmfMarker marker) => stream_.WriteByte((byte)marker);

        void WriteDoubleBytes(double d)
        {
            var bytes = new byte[8];
            BinaryPrimitives.WriteDoubleBigEndian(bytes, d);
            stream_.Write(bytes);
        }

        void WriteU29(int v)
        {
            if (v >= 0x200000)
            {
                stream_.Write(new[] { (byte)(0x80 | v >> 22), (byte)(0x80 | v >> 15 & 0x7f), (byte)(0x80 | v >> 8 & 0x7f), (byte)v });
                return;
            }
            if (v >= 0x4000)
                stream_.WriteByte((byte)(0x80 | v >> 14));
            if (v >= 0x80)
                stream_.WriteByte((byte)(0x80 | v >> 7 & 0x7f));
            stream_.WriteByte((byte)(v & 0x7f));
        }
    }
}
