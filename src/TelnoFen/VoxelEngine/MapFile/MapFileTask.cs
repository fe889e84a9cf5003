/*
 * Encodes and decodes per-chunk voxel data as run-length runs and provides the base for map-file
 * tasks that run either on the calling thread or on a BackgroundWorker. Serialize walks all 4096
 * voxel indices of a chunk through a getter delegate and hands each finished run to Flush, which
 * writes the value in dataSize bytes followed by a UInt16 count. Deserialize reverses this from a
 * given stream offset through a setter delegate. The static getter/setter pairs for value,
 * rotation and packed RGBA color are the delegates meant for these calls, and derived tasks
 * implement Perform and report progress through Report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;

namespace TelnoFen.VoxelEngine.MapFile
{
    public abstract class MapFileTask : ProgressableTask
    {
        public const string EXTENSION = ".mcm";
        
        public const UInt64 MAGIC = 7882217858639490932UL;

        public const UInt32 VERSION = 2;

        protected abstract void Perform();

        /// <summary>
        /// Constructor for the MapFileTask base class. Allows you to customize if the map file
        /// task processes on the current thread or the background thread.
        /// </summary>
        /// <param name="sync">Bool value indicating to process the file task synchronous on the current thread.</param>
        protected MapFileTask(bool sync)
        {
            // Stored before Start is called, which reads it to choose the calling thread or a
            // background worker.
            sync_ = sync;
            // The manager has to be fetched first because settings are read from it on the next
            // line.
            SingletonManager.Get(out voxelManager);
            settings = voxelManager.Settings;
        }

        public override void Start()
        {
            // In synchronous mode Perform has finished by the time Start returns, so callers can
            // read results immediately.
            if (sync_) { Perform(); }

            else
            {
                BackgroundWorker task = new BackgroundWorker();
                task.DoWork += (s, a) => { Perform(); };
                // The worker keeps what Perform throws; it is reported here, which also completes.
                task.RunWorkerCompleted += (s, a) => { if (a.Error != null) CompleteWithError(a.Error.Message, -1); };
                task.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Report progress of the map task.
        /// </summary>
        /// <param name="value">Progress value to report back to the manager using the event handler.</param>
        protected void Report(float value)
        {
            // Maps a task-local progress value into a sub-range of overall progress, e.g. offset
            // 0.5 and scale 0.5 turn a value of 0.4 into 0.7.
            ReportProgress(ProgressOffset + (value * ProgressScale));
        }

        public delegate UInt64 VoxelDataGet(VoxelWrap vox, VoxelChunk chunk, int index3d);
        
        public delegate void VoxelDataSet(VoxelWrap vox, VoxelChunk chunk, int index3d, UInt64 data);

        /// <summary>
        /// Passing a null writer makes Flush only add up run sizes, so this returns the byte count
        /// Serialize would write without writing anything.
        /// </summary>
        public static int GetLength(VoxelDataGet getter, int dataSize, VoxelChunk chunk)
        {
            return Serialize(getter, dataSize, chunk, null);
        }

        /// <summary>
        /// Returns 0 and writes nothing for an empty chunk or one whose values are all zero;
        /// otherwise returns the byte length of the runs written. For example, with dataSize 1 and
        /// values 5,5,5 followed by 4093 zeros, it writes the runs (5,3) and (0,4093), giving a
        /// length of 2 × (1 + 2) = 6.
        /// </summary>
        public static int Serialize(VoxelDataGet getter, int dataSize, VoxelChunk chunk, BinaryWriter writer)
        {
            UInt64 currentValue = 0;
            UInt64 valueRead;
            UInt16 currentCount = 0;
            int length = 0x0;

            if (chunk.Empty)
            {
                return 0;
            }

            bool empty = true;

            // The wrapper from VoxelWrap.Get is reused for every index and handed back by Release
            // after the loop.
            VoxelWrap vox = VoxelWrap.Get();

            for (int i = 0; i < 4096; ++i)
            {
                valueRead = getter(vox, chunk, i);

                if (valueRead != 0) { empty = false; }
                
                if (currentCount == 0)
                {
                    currentValue = valueRead;
                    ++currentCount;
                }
                else if (currentValue == valueRead)
                {
                    ++currentCount;
                }
                else
                {
                    // A run is written only when the value changes, and the last run is flushed
                    // after the loop.
                    Flush(writer, dataSize, currentValue, currentCount, ref length);
                    currentValue = valueRead;
                    currentCount = 1;
                }
            }

            VoxelWrap.Release(vox);

            if (currentCount > 4096) { currentCount = 4096; }

            // When every value is zero, the loop never changes value, so no run has been flushed
            // yet and returning here leaves the writer untouched.
            if (empty) { return 0; }

            Flush(writer, dataSize, currentValue, currentCount, ref length);

            return length;
        }

        /// <summary>
        /// Any dataSize other than 1, 2, 4 or 8 writes no value bytes but still writes the count
        /// and still adds dataSize to the length.
        /// </summary>
        public static void Flush(BinaryWriter writer, int dataSize, UInt64 value, UInt16 count, ref int length)
        {
            if (writer != null)
            {
                if (dataSize == sizeof(byte)) { writer.Write((byte)value); }
                
                if (dataSize == sizeof(UInt16)) { writer.Write((UInt16)value); }
                
                if (dataSize == sizeof(UInt32)) { writer.Write((UInt32)value); }

                if (dataSize == sizeof(UInt64)) { writer.Write(value); }

                writer.Write(count);
            }

            length += dataSize + sizeof(UInt16);
        }

        /// <summary>
        /// Writes a map file to output: MAGIC, VERSION, the chunk count, the headers with their
        /// starts moved past the file's header (so they are offsets in the file, not in data), then
        /// data, whose runs the headers' starts and lengths point at.
        /// </summary>
        public static void WriteMap(Stream output, List<ChunkHeader> headers, MemoryStream data)
        {
            int offset = sizeof(ulong) + sizeof(uint) + sizeof(int) + headers.Count * ChunkHeader.Size;
            var writer = new BinaryWriter(output);
            writer.Write(MAGIC);
            writer.Write(VERSION);
            writer.Write(headers.Count);
            foreach (ChunkHeader header in headers)
            {
                header.valueStart += offset;
                header.rotationStart += offset;
                header.colorStart += offset;
                header.Write(writer);
            }
            writer.Flush();
            data.WriteTo(output);
        }

        public static void Deserialize(VoxelDataSet setter, int dataSize, VoxelChunk chunk,
            BinaryReader reader, int start, int length)
        {
            UInt64 value = 0;
            UInt16 count = 0;
            int c = 0;
            int index = 0;
            // The run count is derived from the byte length Serialize returned, for example 6 / (1
            // + 2) = 2 runs.
            int reads = length / (dataSize + sizeof(UInt16));

            if (length == 0) { return; }

            VoxelWrap vox = VoxelWrap.Get();

            try
            {
                index = 0;
                // Seeking to an absolute offset lets chunks be read in any order from a shared
                // stream.
                reader.BaseStream.Seek(start, SeekOrigin.Begin);

                for (c = 0; c < reads; ++c)
                {
                    if (dataSize == sizeof(byte)) { value = (UInt64)(reader.ReadByte()); }
                    
                    if (dataSize == sizeof(UInt16)) { value = (UInt64)(reader.ReadUInt16()); }
                
                    if (dataSize == sizeof(UInt32)) { value = (UInt64)(reader.ReadUInt32()); }

                    if (dataSize == sizeof(UInt64)) { value = reader.ReadUInt64(); }

                    count = reader.ReadUInt16();

                    // Runs are expanded onto consecutive indices starting from 0, so they must be
                    // in the order Serialize produced them.
                    for (int i = 0; i < count; ++i)
                    {
                        setter(vox, chunk, index++, value);
                    }
                }
            }
            catch { }

            // Release runs even if reading threw, because the empty catch block ends the loop
            // before this line.
            VoxelWrap.Release(vox);
        }

        public static UInt64 GetVoxelValue(VoxelWrap vox, VoxelChunk chunk, int index3d)
        {
            chunk.GetVoxel(index3d, vox);

            if (vox != null)
            {
                return (UInt64)vox.Value;
            }

            return 0;
        }

        public static void SetVoxelValue(VoxelWrap vox, VoxelChunk chunk, int index3d, UInt64 data)
        {
            chunk.GetVoxel(index3d, vox);

            if (vox != null)
            {
                vox.Value = (UInt16)data;
            }
        }

        public static UInt64 GetVoxelRotation(VoxelWrap vox, VoxelChunk chunk, int index3d)
        {
            chunk.GetVoxel(index3d, vox);

            if (vox != null)
            {
                return vox.Rotation;
            }

            return 0;
        }

        public static void SetVoxelRotation(VoxelWrap vox, VoxelChunk chunk, int index3d, UInt64 data)
        {
            chunk.GetVoxel(index3d, vox);

            if (vox != null)
            {
                vox.Rotation = (byte)data;
            }
        }

        public static UInt64 GetVoxelColor(VoxelWrap vox, VoxelChunk chunk, int index3d)
        {
            chunk.GetVoxel(index3d, vox);

            if (vox != null)
            {
                // Packs the channels as r<<24 | g<<16 | b<<8 | a, e.g. r=255, g=0, b=128, a=255
                // gives 0xFF0080FF.
                return (UInt64)((((uint)(vox.r)) << 24) | (((uint)(vox.g)) << 16) | (((uint)(vox.b)) << 8) | ((uint)(vox.a)));
            }

            return 0;
        }

        public static void SetVoxelColor(VoxelWrap vox, VoxelChunk chunk, int index3d, UInt64 data)
        {
            chunk.GetVoxel(index3d, vox);

            // Unpacks the channels in the same byte order that GetVoxelColor packs them.
            vox.r = (byte)((data >> 24) & 0xFF);
            vox.g = (byte)((data >> 16) & 0xFF);
            vox.b = (byte)((data >> 8) & 0xFF);
            vox.a = (byte)(data & 0xFF);
        }
        
        protected VoxelManagerSettings settings;

        protected VoxelManager voxelManager;

        protected Stream stream;

        private bool sync_;

        protected float ProgressScale = 1.00f;

        protected float ProgressOffset = 0.00f;
    }
}
