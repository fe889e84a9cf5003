// Stand-in for the game's backend (deploy server): the island maps (.mcm) and the art the islands need, made by code.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using TelnoFen.VoxelEngine;
using TelnoFen.VoxelEngine.MapFile;

namespace BackendStandIn
{
    /// <summary>
    /// Every island map is the same floating island: x and z in 32..95, bedrock at y 60, stone at
    /// 61-62, dirt at 63 and grass on top at 64, with a log post at (70, 65..67, 70), a bedrock
    /// block at (64, 65, 67) and a flower at (60, 65, 60); the player stands on it at the client
    /// settings' spawn (64, 65, 64). Art is
    /// blank: the voxel atlas bundle (an "atlas" PNG and its "meta" cell list, one 1/16 cell per
    /// texture id), and each object model a bundle whose object has a box collider.
    /// </summary>
    public static class IslandMap
    {
        public const int Min = 32, Max = 95, Ground = 64;

        static readonly Lazy<byte[]> map_ = new Lazy<byte[]>(Build);

        public static ushort Block(int x, int y, int z)
        {
            if (x == 70 && z == 70 && y > Ground && y <= Ground + 3)
                return 4;
            if (x == 60 && z == 60 && y == Ground + 1)
                return 11;
            if (x == 64 && z == 67 && y == Ground + 1)
                return 10;
            if (x < Min || x > Max || z < Min || z > Max || y < Ground - 4 || y > Ground)
                return 0;
            return y == Ground ? (ushort)2 : y == Ground - 1 ? (ushort)1 : y == Ground - 4 ? (ushort)10 : (ushort)3;
        }

        /// <summary>
        /// The map file: MAGIC, VERSION, the chunk count and headers, then each chunk's value runs
        /// (the rotation and colour sections are empty: all zero).
        /// </summary>
        public static byte[] Build()
        {
            var headers = new System.Collections.Generic.List<ChunkHeader>();
            var data = new MemoryStream();
            var writer = new BinaryWriter(data);
            for (int chunk = 0; chunk < 4096; chunk++)
            {
                ushort[] values = new ushort[4096];
                for (int i = 0; i < 4096; i++)
                {
                    VoxelKey key = VoxelMath.Index3DToGlobalKey(chunk, i);
                    values[i] = Block(key.x, key.y, key.z);
                }
                if (values.All(v => v == 0))
                    continue;
                var header = new ChunkHeader { index3D = chunk, valueStart = (int)data.Position };
                int length = 0;
                for (int i = 0; i < 4096;)
                {
                    int run = 1;
                    while (i + run < 4096 && values[i + run] == values[i])
                        run++;
                    MapFileTask.Flush(writer, sizeof(ushort), values[i], (ushort)run, ref length);
                    i += run;
                }
                header.valueLength = length;
                header.rotationStart = header.colorStart = (int)data.Position;
                headers.Add(header);
            }
            var file = new MemoryStream();
            MapFileTask.WriteMap(file, headers, data);
            return file.ToArray();
        }

        [Route("content/islands/")]
        static void PrivateIslandMap(Backend backend, HttpListenerContext context, string path)
        {
            Map(backend, context, path, "islands", "client_map_file");
        }

        [Route("content/common_islands/")]
        static void CommonIslandMap(Backend backend, HttpListenerContext context, string path)
        {
            Map(backend, context, path, "common_islands", "map_file");
        }

        /// <summary>The map under a map name of the table's rows; any other file from data/static, or 404.</summary>
        static void Map(Backend backend, HttpListenerContext context, string path, string table, string column)
        {
            bool map;
            lock (backend.State)
                map = backend.State.Rows(table).Any(row => path == "content/" + table + "/" + (string)row[column]);
            if (map)
                Backend.Respond(context, 200, map_.Value, "application/octet-stream");
            else
                backend.StaticFile(context, path);
        }

        [Route("content/atlases/")]
        static void Atlas(Backend backend, HttpListenerContext context, string path)
        {
            var meta = new JsonArray();
            lock (backend.State)
            {
                foreach (JsonObject texture in backend.State.Rows("textures"))
                {
                    int id = (int)texture["id"];
                    meta.Add(new JsonObject { ["id"] = id, ["x"] = (id % 16) / 16f, ["y"] = (id / 16 % 16) / 16f });
                }
            }
            Backend.Respond(context, 200, Bundle(("atlas.png", Png(256, 256)), ("meta.json", Encoding.UTF8.GetBytes(meta.ToJsonString()))), "application/octet-stream");
        }

        [Route("content/object_models/")]
        static void ObjectModel(Backend backend, HttpListenerContext context, string path)
        {
            Backend.Respond(context, 200, Bundle((Path.GetFileName(path) + ".prefab", Encoding.UTF8.GetBytes("BoxCollider\n"))), "application/octet-stream");
        }

        /// <summary>
        /// An asset bundle as the engine stand-in reads it: a zip of the assets.
        /// </summary>
        public static byte[] Bundle(params (string name, byte[] bytes)[] assets)
        {
            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var asset in assets)
                {
                    using (Stream entry = zip.CreateEntry(asset.name).Open())
                        entry.Write(asset.bytes, 0, asset.bytes.Length);
                }
            }
            return stream.ToArray();
        }

        /// <summary>
        /// A grey PNG of that size.
        /// </summary>
        public static byte[] Png(int width, int height)
        {
            var raw = new MemoryStream();
            for (int y = 0; y < height; y++)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width * 3; x++)
                    raw.WriteByte(128);
            }
            var packed = new MemoryStream();
            using (var zlib = new ZLibStream(packed, CompressionLevel.Optimal, true))
                raw.WriteTo(zlib);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new MemoryStream();
            header.Write(BigEndian(width), 0, 4);
            header.Write(BigEndian(height), 0, 4);
            header.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5);
            Chunk(png, "IHDR", header.ToArray());
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            png.Write(BigEndian(data.Length), 0, 4);
            png.Write(typed, 0, typed.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typed)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            png.Write(BigEndian((int)~crc), 0, 4);
        }

        static byte[] BigEndian(int value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
    }
}
