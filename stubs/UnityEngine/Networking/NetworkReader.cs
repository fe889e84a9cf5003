// Stand-in for UNet's NetworkReader: reads what NetworkWriter writes, in UNet's encodings.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkReader
    {
        private readonly byte[] buffer_;
        private int pos_;

        public NetworkReader(byte[] buffer)
        {
            buffer_ = buffer;
        }

        public byte ReadByte()
        {
            if (pos_ >= buffer_.Length) throw new IndexOutOfRangeException("NetworkReader: read past the end");
            return buffer_[pos_++];
        }

        public bool ReadBoolean() => ReadByte() != 0;
        public ushort ReadUInt16() => (ushort)(ReadByte() | ReadByte() << 8);
        public int ReadInt32() => (int)ReadUInt32();
        /// <summary>
        /// Private here, while UNet's NetworkReader exposes ReadUInt32 publicly; the byte layout is
        /// the same, low 16 bits first.
        /// </summary>
        private uint ReadUInt32() => ReadUInt16() | (uint)ReadUInt16() << 16;
        public float ReadSingle() => BitConverter.UInt32BitsToSingle(ReadUInt32());
        public Vector2 ReadVector2() => new Vector2(ReadSingle(), ReadSingle());
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Color ReadColor() => new Color(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());

        public string ReadString()
        {
            int count = ReadUInt16();
            if (pos_ + count > buffer_.Length) throw new IndexOutOfRangeException("NetworkReader: read past the end");
            pos_ += count;
            return Encoding.UTF8.GetString(buffer_, pos_ - count, count);
        }

        public uint ReadPackedUInt32()
        {
            uint a0 = ReadByte();
            if (a0 < 241) return a0;
            if (a0 <= 248) return 240 + 256 * (a0 - 241) + ReadByte();
            if (a0 == 249) return 2288 + 256 * (uint)ReadByte() + ReadByte();
            if (a0 == 250) return ReadUInt16() | (uint)ReadByte() << 16;
            if (a0 == 251) return ReadUInt32();
            throw new IndexOutOfRangeException("ReadPackedUInt32: bad first byte " + a0);
        }

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var msg = new TMsg();
            msg.Deserialize(this);
            return msg;
        }
    }
}
