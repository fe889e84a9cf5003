// Stand-in for UNet's NetworkWriter: UNet's byte encodings (little-endian, packed uint32, u16-counted UTF-8 strings).
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        private readonly MemoryStream stream_ = new MemoryStream();

        public byte[] ToArray() => stream_.ToArray();

        public void Write(byte value) => stream_.WriteByte(value);
        public void Write(bool value) => Write((byte)(value ? 1 : 0));
        public void Write(ushort value) { Write((byte)value); Write((byte)(value >> 8)); }
        public void Write(int value) => Write((uint)value);
        /// <summary>
        /// Private here, while UNet's NetworkWriter has a public Write(uint); outside callers reach
        /// this encoding only through Write(int) or WritePackedUInt32.
        /// </summary>
        private void Write(uint value) { Write((ushort)value); Write((ushort)(value >> 16)); }
        public void Write(float value) => Write(BitConverter.SingleToUInt32Bits(value));
        public void Write(Vector2 value) { Write(value.x); Write(value.y); }
        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
        public void Write(Quaternion value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }
        public void Write(Color value) { Write(value.r); Write(value.g); Write(value.b); Write(value.a); }

        /// <summary>null is written as an empty string.</summary>
        public void Write(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? "");
            if (bytes.Length > 32767) throw new IndexOutOfRangeException("string too long: " + bytes.Length + " bytes");
            Write((ushort)bytes.Length);
            stream_.Write(bytes, 0, bytes.Length);
        }

        public void WritePackedUInt32(uint value)
        {
            if (value <= 240)
            {
                Write((byte)value);
            }
            else if (value <= 2287)
            {
                Write((byte)((value - 240) / 256 + 241));
                Write((byte)((value - 240) % 256));
            }
            else if (value <= 67823)
            {
                Write((byte)249);
                Write((byte)((value - 2288) / 256));
                Write((byte)((value - 2288) % 256));
            }
            else if (value <= 16777215)
            {
                Write((byte)250);
                Write((ushort)value);
                Write((byte)(value >> 16));
            }
            else
            {
                Write((byte)251);
                Write(value);
            }
        }
    }
}
