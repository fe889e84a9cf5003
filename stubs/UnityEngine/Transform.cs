// Stand-in for UnityEngine.Transform (headless): parent/child tree with real position-rotation-scale math.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    internal Vector3 localPos_, localScale_ = Vector3.one;
    internal Quaternion localRot_ = Quaternion.identity;
    internal Transform parent_;
    internal readonly List<Transform> children_ = new List<Transform>();

    public Transform parent { get => parent_; set => SetParent(value); }
    public int childCount => children_.Count;
    public Transform GetChild(int index) => children_[index];
    /// <summary>
    /// Unity walks the live child list, so children reparented during a loop can be skipped, while
    /// this stub iterates a snapshot taken at the call.
    /// </summary>
    public IEnumerator GetEnumerator() => children_.ToArray().GetEnumerator();

    public void SetParent(Transform parent) => SetParent(parent, true);

    // true keeps the world position, rotation and scale; false keeps the local ones. null makes it a scene root.
    public void SetParent(Transform parent, bool worldPositionStays)
    {
        if (parent == null) parent = null;
        if (parent == parent_) return;
        Vector3 wp = position, ws = lossyScale;
        Quaternion wr = rotation;
        bool was = go_.activeInHierarchy;
        if (parent_ != null) parent_.children_.Remove(this);
        else if (!go_.asset_) Host.roots_.Remove(go_);
        parent_ = parent;
        if (parent != null) parent.children_.Add(this);
        else if (!go_.asset_) Host.roots_.Add(go_);
        if (worldPositionStays)
        {
            position = wp;
            rotation = wr;
            Vector3 ps = parent != null ? parent.lossyScale : Vector3.one;
            localScale_ = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
        }
        if (was != go_.activeInHierarchy) go_.Activate(!was);
    }

    static float Div(float a, float b) => b == 0f ? 0f : a / b;

    public Vector3 localPosition { get => localPos_; set => localPos_ = value; }
    public Quaternion localRotation { get => localRot_; set => localRot_ = value; }
    public Vector3 localScale { get => localScale_; set => localScale_ = value; }

    public Vector3 position
    {
        get => parent_ == null ? localPos_ : parent_.TransformPoint(localPos_);
        set => localPos_ = parent_ == null ? value : parent_.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => parent_ == null ? localRot_ : parent_.rotation * localRot_;
        set => localRot_ = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value;
    }

    public Vector3 lossyScale => parent_ == null ? localScale_ : Vector3.Scale(parent_.lossyScale, localScale_);

    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 up => rotation * Vector3.up;
    public Vector3 right => rotation * Vector3.right;

    public Vector3 TransformPoint(Vector3 p)
    {
        for (Transform t = this; t != null; t = t.parent_)
            p = t.localRot_ * Vector3.Scale(t.localScale_, p) + t.localPos_;
        return p;
    }

    public Vector3 InverseTransformPoint(Vector3 p)
    {
        if (parent_ != null) p = parent_.InverseTransformPoint(p);
        p = Quaternion.Inverse(localRot_) * (p - localPos_);
        return new Vector3(Div(p.x, localScale_.x), Div(p.y, localScale_.y), Div(p.z, localScale_.z));
    }

    public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

    public void LookAt(Vector3 worldPosition, Vector3 worldUp)
    {
        Vector3 dir = worldPosition - position;
        if (dir.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(dir, worldUp);
    }

    // Rotates by angle degrees about an axis given in local space.
    public void Rotate(Vector3 axis, float angle) => localRot_ = localRot_ * Quaternion.AngleAxis(angle, axis);
}
