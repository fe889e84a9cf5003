// Stand-in for UnityEngine.Mesh (headless): vertex data stored as copies; normals and bounds really computed.
using System;

namespace UnityEngine;

public sealed class Mesh : Object
{
    Vector3[] vertices_ = new Vector3[0], normals_ = new Vector3[0];
    Vector2[] uv_ = new Vector2[0];
    Color[] colors_ = new Color[0];
    int[] triangles_ = new int[0];

    static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

    public Vector3[] vertices { get => Copy(vertices_); set => vertices_ = Copy(value); }
    public Vector3[] normals { get => Copy(normals_); set => normals_ = Copy(value); }
    public Vector2[] uv { get => Copy(uv_); set => uv_ = Copy(value); }
    public Color[] colors { get => Copy(colors_); set => colors_ = Copy(value); }
    public Color32[] colors32
    {
        get => Array.ConvertAll(colors_, c => (Color32)c);
        set => colors_ = value == null ? new Color[0] : Array.ConvertAll(value, c => (Color)c);
    }
    /// <summary>
    /// Unity checks on assignment that every index names an existing vertex and then recalculates
    /// the bounds. This setter only stores a copy, so the bounds change only through
    /// RecalculateBounds or the bounds setter.
    /// </summary>
    public int[] triangles { get => Copy(triangles_); set => triangles_ = Copy(value); }
    public int vertexCount => vertices_.Length;
    public Bounds bounds { get; set; }

    public void Clear()
    {
        vertices_ = new Vector3[0]; normals_ = new Vector3[0]; uv_ = new Vector2[0];
        colors_ = new Color[0]; triangles_ = new int[0];
    }

    // Each vertex gets the normalized sum of the normals of the triangles that use it.
    public void RecalculateNormals()
    {
        var n = new Vector3[vertices_.Length];
        for (int i = 0; i + 2 < triangles_.Length; i += 3)
        {
            int a = triangles_[i], b = triangles_[i + 1], c = triangles_[i + 2];
            Vector3 f = Vector3.Cross(vertices_[b] - vertices_[a], vertices_[c] - vertices_[a]).normalized;
            n[a] += f; n[b] += f; n[c] += f;
        }
        for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
        normals_ = n;
    }

    public void RecalculateBounds()
    {
        if (vertices_.Length == 0) { bounds = new Bounds(); return; }
        var b = new Bounds(vertices_[0], Vector3.zero);
        foreach (var v in vertices_) b.Encapsulate(v);
        bounds = b;
    }

    // Unit cube centred on the origin: 24 vertices (4 a face), 12 triangles, normals, uvs.
    internal static Mesh Cube()
    {
        var dirs = new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
        var v = new Vector3[24]; var nr = new Vector3[24]; var uv = new Vector2[24]; var t = new int[36];
        for (int f = 0; f < 6; f++)
        {
            Vector3 n = dirs[f], u = Vector3.Cross(n, f < 2 ? Vector3.up : Vector3.right), w = Vector3.Cross(n, u);
            if (Vector3.Dot(Vector3.Cross(w, u), n) < 0) (u, w) = (w, u);
            Vector3 o = n * 0.5f;
            v[f * 4] = o - u * 0.5f - w * 0.5f; v[f * 4 + 1] = o - u * 0.5f + w * 0.5f;
            v[f * 4 + 2] = o + u * 0.5f + w * 0.5f; v[f * 4 + 3] = o + u * 0.5f - w * 0.5f;
            uv[f * 4] = new Vector2(0, 0); uv[f * 4 + 1] = new Vector2(0, 1); uv[f * 4 + 2] = new Vector2(1, 1); uv[f * 4 + 3] = new Vector2(1, 0);
            for (int k = 0; k < 4; k++) nr[f * 4 + k] = n;
            int[] q = { 0, 1, 2, 0, 2, 3 };
            for (int k = 0; k < 6; k++) t[f * 6 + k] = f * 4 + q[k];
        }
        var m = new Mesh { name = "Cube", vertices_ = v, normals_ = nr, uv_ = uv, triangles_ = t };
        m.RecalculateBounds();
        return m;
    }
}
