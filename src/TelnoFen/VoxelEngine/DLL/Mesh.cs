using System;
using UnityEngine;

namespace TelnoFen.VoxelEngine.DLL
{
    /// <summary>
    /// Quad geometry built off the main thread: 4 vertices and 6 indices a quad, filled from the
    /// front; visibleQuadCount is the next free quad. FlushToUnity hands the used quads to a Unity mesh.
    /// </summary>
    public class Mesh
    {
        public Vector3[] vertices;
        public Vector3[] normals;
        public Color32[] colors;
        public Vector2[] uv;
        public int[] triangles;
        public int visibleQuadCount;
        /// <summary>
        /// Index of the size-class pool the mesh came from (MultiPoolMeshHolder).
        /// </summary>
        public int poolSizeIndex;

        public int MaxQuadCount
        {
            get { return vertices == null ? 0 : vertices.Length / 4; }
        }

        public void SetSize(int quads)
        {
            vertices = new Vector3[quads * 4];
            normals = new Vector3[quads * 4];
            colors = new Color32[quads * 4];
            uv = new Vector2[quads * 4];
            triangles = new int[quads * 6];
            visibleQuadCount = 0;
        }

        /// <summary>
        /// Copies the used quads into target, which must be at least as large.
        /// </summary>
        public void CopyTo(Mesh target)
        {
            int count = visibleQuadCount * 4;
            Array.Copy(vertices, target.vertices, count);
            Array.Copy(normals, target.normals, count);
            Array.Copy(colors, target.colors, count);
            Array.Copy(uv, target.uv, count);
            Array.Copy(triangles, target.triangles, visibleQuadCount * 6);
        }

        /// <summary>
        /// Turns every quad past visibleQuadCount into a degenerate one that draws nothing.
        /// </summary>
        public void FillRestOfMeshWithVoid()
        {
            Array.Clear(triangles, visibleQuadCount * 6, triangles.Length - visibleQuadCount * 6);
            Array.Clear(vertices, visibleQuadCount * 4, vertices.Length - visibleQuadCount * 4);
        }

        /// <summary>
        /// Appends source's quads rotated about the model origin, moved by offset, tinted by color.
        /// </summary>
        public void PushMesh(Mesh source, Vector3 offset, Quaternion rotation, Color color)
        {
            int start = visibleQuadCount * 4;
            int count = source.visibleQuadCount * 4;
            for (int i = 0; i < count; i++)
            {
                vertices[start + i] = rotation * source.vertices[i] + offset;
                normals[start + i] = rotation * source.normals[i];
                Color c = source.colors[i];
                colors[start + i] = new Color(c.r * color.r, c.g * color.g, c.b * color.b, c.a * color.a);
                uv[start + i] = source.uv[i];
            }
            int tris = visibleQuadCount * 6;
            for (int i = 0; i < source.visibleQuadCount * 6; i++)
            {
                triangles[tris + i] = source.triangles[i] + start;
            }
            visibleQuadCount += source.visibleQuadCount;
        }

        /// <summary>
        /// Gives the Unity mesh the used quads only.
        /// </summary>
        public void FlushToUnity(UnityEngine.Mesh mesh)
        {
            int count = visibleQuadCount * 4;
            mesh.Clear();
            mesh.vertices = Used(vertices, count);
            mesh.normals = Used(normals, count);
            mesh.colors32 = Used(colors, count);
            mesh.uv = Used(uv, count);
            mesh.triangles = Used(triangles, visibleQuadCount * 6);
            mesh.RecalculateBounds();
        }

        private static T[] Used<T>(T[] items, int count)
        {
            var result = new T[count];
            Array.Copy(items, result, count);
            return result;
        }
    }
}
