/*
 * Each frame UpdateClouds grows a drift distance; when it crosses a whole cell, Build remakes the
 * mesh from the pattern shifted by that many cells, and between rebuilds only the view slides by
 * the remainder. The view is made on the first update that finds both a material and a parent, and
 * the layer is centred over a span of 16 * VoxelsChunkSize units.
 */
using TelnoFen.MagicCraft.Content;
using TelnoFen.VoxelEngine;
using UnityEngine;

namespace TelnoFen.CloudEngine
{
    /// <summary>
    /// A layer of flat clouds over the island (ClientSettings.CloudsHeight, else just above the
    /// world) that drifts along +x. Cloud cells follow a fixed pattern; the mesh is rebuilt each time
    /// the layer has drifted by a whole cell.
    /// </summary>
    public class CloudManager
    {
        /// <summary>
        /// The layer is 32 by 32 cells of 16 units, 512 units across; Speed is units of drift per
        /// second.
        /// </summary>
        private const int Cells = 32;
        private const float CellSize = 16f;
        private const float Speed = 0.5f;

        private readonly VoxelManagerSettings settings_;
        private CloudView view_;
        private float drift_;
        /// <summary>
        /// Drift never gives int.MinValue, so the first update always builds the mesh.
        /// </summary>
        private int shift_ = int.MinValue;

        public CloudManager(VoxelManagerSettings settings)
        {
            settings_ = settings;
        }

        /// <summary>
        /// Per frame; nothing is shown until the cloud material is set.
        /// </summary>
        public void UpdateClouds()
        {
            // Until both are set, the drift does not grow either.
            if (settings_.CloudMaterial == null || settings_.parent == null) return;
            float height = ContentMap.ClientSettings != null && ContentMap.ClientSettings.CloudsHeight > 0
                ? ContentMap.ClientSettings.CloudsHeight : settings_.LevelSizeY * settings_.ChunkSize + 8;
            if (view_ == null)
            {
                view_ = new CloudView(settings_.CloudMaterial, settings_.parent.transform, Vector3.zero, settings_.renderGraphics);
            }
            drift_ += Time.deltaTime * Speed;
            // E.g. drift 40 gives shift 2; at Speed 0.5 a new shift comes every 32 seconds.
            int shift = Mathf.FloorToInt(drift_ / CellSize);
            if (shift != shift_)
            {
                shift_ = shift;
                Build(shift);
                view_.RefreshMesh();
            }
            // E.g. VoxelsChunkSize 16 gives (256 - 512) / 2 = -128.
            float origin = (16 * settings_.VoxelsChunkSize - Cells * CellSize) / 2f;
            // The x offset stays within 0..16, and pattern cell p lands at p * 16 + drift both
            // before and after each rebuild, so the motion stays smooth.
            view_.GameObject.transform.localPosition = new Vector3(origin + drift_ - shift * CellSize, height, origin);
        }

        public void Clear()
        {
            if (view_ != null) view_.Clear();
        }

        /// <summary>
        /// Whether pattern cell (x, z) holds cloud: about two cells in five.
        /// </summary>
        public static bool IsCloud(int x, int z)
        {
            // A hash of the coordinates, so a cell's answer never changes and the pattern needs no
            // storage.
            uint h = (uint)(x * 73856093 ^ z * 19349663);
            h ^= h >> 13;
            h *= 0x5bd1e995;
            h ^= h >> 15;
            return h % 5 < 2;
        }

        private void Build(int shift)
        {
            // Counting first sizes the arrays exactly; the fill pass must test the same cells.
            int count = 0;
            for (int x = 0; x < Cells; x++)
                for (int z = 0; z < Cells; z++)
                    if (IsCloud(x - shift, z)) count++;
            // Each cell gets 8 vertices and 12 indices: the quad and a copy wound the other way,
            // so it shows from below too.
            var vertices = new Vector3[count * 8];
            var triangles = new int[count * 12];
            var colors = new Color32[count * 8];
            int q = 0;
            for (int x = 0; x < Cells; x++)
            {
                for (int z = 0; z < Cells; z++)
                {
                    // x - shift moves the pattern one cell towards +x for each shift.
                    if (!IsCloud(x - shift, z)) continue;
                    float x0 = x * CellSize, x1 = x0 + CellSize, z0 = z * CellSize, z1 = z0 + CellSize;
                    Vector3[] corners = { new Vector3(x0, 0, z0), new Vector3(x0, 0, z1), new Vector3(x1, 0, z1), new Vector3(x1, 0, z0) };
                    for (int k = 0; k < 4; k++)
                    {
                        vertices[q * 8 + k] = corners[k];
                        vertices[q * 8 + 4 + k] = corners[3 - k];
                    }
                    for (int k = 0; k < 8; k++) colors[q * 8 + k] = new Color32(255, 255, 255, 255);
                    int[] quad = { 0, 1, 2, 0, 2, 3 };
                    for (int k = 0; k < 6; k++)
                    {
                        triangles[q * 12 + k] = q * 8 + quad[k];
                        triangles[q * 12 + 6 + k] = q * 8 + 4 + quad[k];
                    }
                    q++;
                }
            }
            // Triangles are set last, after Clear, so no index points to a vertex that is gone.
            view_.Mesh.Clear();
            view_.Mesh.vertices = vertices;
            view_.Mesh.colors32 = colors;
            view_.Mesh.triangles = triangles;
        }
    }
}
