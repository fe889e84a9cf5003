using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace TelnoFen.VoxelEngine
{
    /// <summary>
    /// A box of blocks copied out of the world (GetFrom), turned or mirrored as a whole, and
    /// pasted back (SetTo). scale is the box's size in blocks; the cells run x fastest, then y,
    /// then z. Serialize gives the .mcb file: "MCB" and a format byte, then gzip of the scale
    /// (three Int32) and every cell's value (UInt16) and rotation (byte).
    /// </summary>
    public class VoxelBoxHolder
    {
        private const byte Version = 1;

        public VoxelKey scale;
        public bool Filled;

        private ushort[] values_ = new ushort[0];
        private byte[] rotations_ = new byte[0];

        public void Clear()
        {
            scale = new VoxelKey();
            values_ = new ushort[0];
            rotations_ = new byte[0];
            Filled = false;
        }

        /// <summary>
        /// Copies the blocks from min to min + size, both ends inside; outside the world is air.
        /// </summary>
        public void GetFrom(VoxelManager manager, VoxelKey min, VoxelKey size)
        {
            Resize(size + new VoxelKey(1, 1, 1));
            VoxelWrap wrap = VoxelWrap.Get();
            for (int z = 0; z < scale.z; z++)
                for (int y = 0; y < scale.y; y++)
                    for (int x = 0; x < scale.x; x++)
                    {
                        manager.GetVoxel(wrap, min + new VoxelKey(x, y, z));
                        bool inside = wrap.parent != null && !wrap.isNull;
                        values_[Index(x, y, z)] = inside ? wrap.Value : (ushort)0;
                        rotations_[Index(x, y, z)] = inside ? wrap.Rotation : (byte)0;
                    }
            VoxelWrap.Release(wrap);
            Filled = true;
        }

        /// <summary>
        /// Pastes the box with its corner at min. withAir also clears the cells the box holds as
        /// air; without it only the box's blocks are written. The chunks touched are remeshed.
        /// </summary>
        public void SetTo(VoxelManager manager, VoxelKey min, bool withAir)
        {
            var touched = new HashSet<VoxelChunk>();
            for (int z = 0; z < scale.z; z++)
                for (int y = 0; y < scale.y; y++)
                    for (int x = 0; x < scale.x; x++)
                    {
                        int i = Index(x, y, z);
                        if (values_[i] != 0 || withAir)
                            manager.SetVoxelQuietly(min + new VoxelKey(x, y, z), values_[i], rotations_[i], touched);
                    }
            manager.Remesh(touched);
        }

        public void RotateXplus90() { Rotate(Vector3.right, 90); }
        public void RotateXminus90() { Rotate(Vector3.right, -90); }
        public void RotateYplus90() { Rotate(Vector3.up, 90); }
        public void RotateYminus90() { Rotate(Vector3.up, -90); }
        public void RotateZplus90() { Rotate(Vector3.forward, 90); }
        public void RotateZminus90() { Rotate(Vector3.forward, -90); }

        public void MirrorX() { Mirror(new VoxelKey(1, 0, 0)); }
        public void MirrorY() { Mirror(new VoxelKey(0, 1, 0)); }
        public void MirrorZ() { Mirror(new VoxelKey(0, 0, 1)); }

        public byte[] Serialize()
        {
            var stream = new MemoryStream();
            stream.Write(new byte[] { (byte)'M', (byte)'C', (byte)'B', Version }, 0, 4);
            using (var writer = new BinaryWriter(new GZipStream(stream, CompressionMode.Compress, true)))
            {
                writer.Write(scale.x);
                writer.Write(scale.y);
                writer.Write(scale.z);
                for (int i = 0; i < values_.Length; i++)
                {
                    writer.Write(values_[i]);
                    writer.Write(rotations_[i]);
                }
            }
            return stream.ToArray();
        }

        /// <summary>
        /// Throws InvalidDataException on bytes that are no voxel box; the holder is then unchanged.
        /// </summary>
        public void Deserialize(byte[] bytes)
        {
            if (bytes.Length < 4 || bytes[0] != 'M' || bytes[1] != 'C' || bytes[2] != 'B' || bytes[3] != Version)
                throw new InvalidDataException("Not a voxel box");
            using (var reader = new BinaryReader(new GZipStream(new MemoryStream(bytes, 4, bytes.Length - 4), CompressionMode.Decompress)))
            {
                var size = new VoxelKey(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
                if (size.x <= 0 || size.y <= 0 || size.z <= 0 || (long)size.x * size.y * size.z > 256 * 256 * 256)
                    throw new InvalidDataException("Bad voxel box size " + size);
                var values = new ushort[size.x * size.y * size.z];
                var rotations = new byte[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = reader.ReadUInt16();
                    rotations[i] = reader.ReadByte();
                }
                scale = size;
                values_ = values;
                rotations_ = rotations;
            }
            Filled = true;
        }

        private int Index(int x, int y, int z)
        {
            return x + scale.x * (y + scale.y * z);
        }

        private void Resize(VoxelKey size)
        {
            scale = size;
            values_ = new ushort[size.x * size.y * size.z];
            rotations_ = new byte[values_.Length];
        }

        /// <summary>
        /// Turns the box about its centre; cells and the blocks' own rotations turn with it.
        /// </summary>
        private void Rotate(Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            Vector3 oldSize = scale.ToVector3();
            Vector3 turned = turn * oldSize;
            VoxelKey size = new VoxelKey(Mathf.RoundToInt(Mathf.Abs(turned.x)), Mathf.RoundToInt(Mathf.Abs(turned.y)), Mathf.RoundToInt(Mathf.Abs(turned.z)));
            ushort[] values = values_;
            byte[] rotations = rotations_;
            VoxelKey old = scale;
            Resize(size);
            for (int z = 0; z < old.z; z++)
                for (int y = 0; y < old.y; y++)
                    for (int x = 0; x < old.x; x++)
                    {
                        Vector3 cell = turn * (new Vector3(x + 0.5f, y + 0.5f, z + 0.5f) - oldSize * 0.5f) + size.ToVector3() * 0.5f;
                        int from = x + old.x * (y + old.y * z);
                        int to = Index(Mathf.FloorToInt(cell.x), Mathf.FloorToInt(cell.y), Mathf.FloorToInt(cell.z));
                        values_[to] = values[from];
                        rotations_[to] = Turn(rotations[from], turn);
                    }
        }

        /// <summary>
        /// The block rotation (0..23) that is the given one turned further by turn.
        /// </summary>
        private static byte Turn(byte rotation, Quaternion turn)
        {
            return VoxelMath.NearestRotation(turn * VoxelMath.GetRotation(rotation), 24);
        }

        private void Mirror(VoxelKey axis)
        {
            ushort[] values = (ushort[])values_.Clone();
            byte[] rotations = (byte[])rotations_.Clone();
            for (int z = 0; z < scale.z; z++)
                for (int y = 0; y < scale.y; y++)
                    for (int x = 0; x < scale.x; x++)
                    {
                        int from = Index(x, y, z);
                        int to = Index(axis.x != 0 ? scale.x - 1 - x : x, axis.y != 0 ? scale.y - 1 - y : y, axis.z != 0 ? scale.z - 1 - z : z);
                        values_[to] = values[from];
                        rotations_[to] = rotations[from];
                    }
        }
    }
}
