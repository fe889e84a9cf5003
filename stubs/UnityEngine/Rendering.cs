// Stand-in for UnityEngine's renderers, colliders and Camera (headless): data holders; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine;

public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

public class MeshFilter : Component
{
    public Mesh sharedMesh { get; set; }
}

public class Renderer : Component
{
    Material[] mats_ = new Material[0];

    public bool enabled { get; set; } = true;
    public bool receiveShadows { get; set; } = true;
    public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
    public bool useLightProbes { get; set; } = true;
    public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

    public Material sharedMaterial
    {
        get => mats_.Length > 0 ? mats_[0] : null;
        set
        {
            mats_ = mats_.Length > 0 ? (Material[])mats_.Clone() : new Material[1];
            mats_[0] = value;
        }
    }

    public Material[] sharedMaterials
    {
        get => (Material[])mats_.Clone();
        set => mats_ = value == null ? new Material[0] : (Material[])value.Clone();
    }
}

public class MeshRenderer : Renderer { }
public class SkinnedMeshRenderer : Renderer { }

public class Collider : Component
{
    internal static readonly List<Collider> all_ = new List<Collider>();
    public Collider() { all_.Add(this); }

    public bool enabled { get; set; } = true;

    // The world-space axis-aligned box around the collider.
    public Bounds bounds => World(LocalBounds);

    internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);

    Bounds World(Bounds local)
    {
        Vector3 c = local.center, e = local.extents;
        var b = new Bounds(transform.TransformPoint(c - e), Vector3.zero);
        for (int i = 1; i < 8; i++)
            b.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
        return b;
    }
}

public class BoxCollider : Collider
{
    public Vector3 center { get; set; }
    public Vector3 size { get; set; } = Vector3.one;
    internal override Bounds LocalBounds => new Bounds(center, size);
}

public class MeshCollider : Collider
{
    public Mesh sharedMesh { get; set; }
    /// <summary>
    /// Stored only: the local box below is the mesh's bounds whether convex or not, and raycasts
    /// test that box rather than the mesh's triangles as Unity does.
    /// </summary>
    public bool convex { get; set; }

    internal override Bounds LocalBounds
    {
        get
        {
            Mesh m = sharedMesh ?? GetComponent<MeshFilter>()?.sharedMesh;
            if (m == null) return base.LocalBounds;
            m.RecalculateBounds();
            return m.bounds;
        }
    }
}

public class Camera : Behaviour
{
    public float fieldOfView { get; set; } = 60f;
    public float nearClipPlane { get; set; } = 0.3f;
    public int cullingMask { get; set; } = -1;
    public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
    /// <summary>
    /// Read-only here and always the screen ratio (1 when the screen height is 0), while Unity's
    /// Camera.aspect can also be set.
    /// </summary>
    public float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

    float HalfHeight => (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);

    // Pinhole: the screen centre looks along the camera's forward; the ray starts on the near plane.
    public Ray ScreenPointToRay(Vector3 position)
    {
        float h = HalfHeight, w = h * aspect;
        var local = new Vector3((position.x / Screen.width * 2f - 1f) * w, (position.y / Screen.height * 2f - 1f) * h, 1f);
        Vector3 dir = transform.rotation * local;
        return new Ray(transform.position + dir * nearClipPlane, dir);
    }

    // Pixels from the bottom-left; z is the distance along forward (negative behind the camera).
    public Vector3 WorldToScreenPoint(Vector3 position)
    {
        Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
        float h = HalfHeight, w = h * aspect;
        return new Vector3((p.x / (p.z * w) + 1f) * 0.5f * Screen.width, (p.y / (p.z * h) + 1f) * 0.5f * Screen.height, p.z);
    }
}
