using System.Collections.Generic;
using System.IO;

namespace TelnoFen.VoxelEngine.MapFile
{
    /// <summary>
    /// Writes the whole world to path + EXTENSION in the format MapFileDeserializeTask reads. A chunk
    /// not in memory is read from the loaded map file with its stored edits on top; chunks with
    /// nothing to store get no header.
    /// </summary>
    public class MapFileSerializeTask : MapFileTask
    {
        protected readonly string path_;
        private BinaryReader mapReader_;

        public MapFileSerializeTask(string path, bool sync) : base(sync)
        {
            path_ = path;
        }

        protected override void Perform()
        {
            var headers = new List<ChunkHeader>();
            var data = new MemoryStream();
            var writer = new BinaryWriter(data);
            for (int i = 0; i < voxelManager.map.Length; i++)
            {
                VoxelChunk chunk = LoadedChunk(i);
                if (chunk == null) continue;
                var header = new ChunkHeader { index3D = i };
                header.valueStart = (int)data.Position;
                header.valueLength = Serialize(GetVoxelValue, sizeof(ushort), chunk, writer);
                header.rotationStart = (int)data.Position;
                header.rotationLength = Serialize(GetVoxelRotation, sizeof(byte), chunk, writer);
                header.colorStart = (int)data.Position;
                header.colorLength = Serialize(GetVoxelColor, sizeof(uint), chunk, writer);
                ReleaseLoaded(chunk);
                if (header.valueLength + header.rotationLength + header.colorLength > 0) headers.Add(header);
                Report(0.9f * i / voxelManager.map.Length);
            }

            using (Stream file = File.Create(path_ + EXTENSION))
            {
                WriteMap(file, headers, data);
            }
            Report(1);
            Complete();
        }

        /// <summary>
        /// The chunk at index with its voxels in memory: itself when it has a map, else a copy
        /// loaded for the save (handed back by ReleaseLoaded), or null when it holds nothing.
        /// </summary>
        protected VoxelChunk LoadedChunk(int index)
        {
            VoxelChunk live = voxelManager.map[index];
            if (live.HasMap) return live;
            if (settings.mapFile == null && live.dif == null) return null;

            var copy = new VoxelChunk(settings, index);
            copy.Init(false);
            if (settings.mapFile != null)
            {
                if (mapReader_ == null) mapReader_ = new BinaryReader(new MemoryStream(settings.mapFile.Data));
                settings.mapFile.LoadChunk(mapReader_, copy);
            }
            for (int i = 0; live.dif != null && i < live.dif.Length; i++)
            {
                VoxelHolder edit = live.dif[i];
                if (edit != null) copy.SetVoxel(i, edit.value, false, false, edit.rotation);
            }
            return copy;
        }

        protected void ReleaseLoaded(VoxelChunk chunk)
        {
            if (voxelManager.map[chunk.Index3D] != chunk) chunk.DisposeMap();
        }
    }
}
