// Stand-in for NGUI's layout helpers (UIWidgetContainer, UIGrid, UITable, UIScrollView, NGUIMath, EnvelopContent, UIFollowTarget): children placed in order, bounds from widget sizes.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour
{
    protected List<Transform> ActiveChildren()
    {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
            if (transform.GetChild(i).gameObject.activeSelf) list.Add(transform.GetChild(i));
        return list;
    }

    // The widget's companion child: the one named so, else a new child carrying T.
    internal static T Companion<T>(Component owner, string name) where T : Component
    {
        Transform t = owner.transform;
        for (int i = 0; i < t.childCount; i++)
        {
            T found = t.GetChild(i).name == name ? t.GetChild(i).GetComponent<T>() : null;
            if (found != null) return found;
        }
        GameObject go = new GameObject(name);
        go.layer = owner.gameObject.layer;
        go.transform.SetParent(t, false);
        return go.AddComponent<T>();
    }
}

public class UIGrid : UIWidgetContainer
{
    public enum Arrangement { Horizontal, Vertical }

    public Arrangement arrangement;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public int maxPerLine;
    public UIWidget.Pivot pivot;
    int placed_ = -1;

    // Lays out again whenever the number of active children changed.
    protected void Update() { if (ActiveChildren().Count != placed_) Reposition(); }

    public void Reposition()
    {
        List<Transform> kids = ActiveChildren();
        int n = placed_ = kids.Count, per = maxPerLine > 0 ? maxPerLine : Math.Max(n, 1);
        bool horizontal = arrangement == Arrangement.Horizontal;
        int lines = (n + per - 1) / per, along = Math.Min(n, per);
        int cols = horizontal ? along : lines, rows = horizontal ? lines : along;
        Vector2 f = UIWidget.PivotOffset(pivot);
        float ox = -(cols - 1) * cellWidth * f.x, oy = (rows - 1) * cellHeight * (1f - f.y);
        for (int i = 0; i < n; i++)
        {
            int x = horizontal ? i % per : i / per, y = horizontal ? i / per : i % per;
            kids[i].localPosition = new Vector3(ox + x * cellWidth, oy - y * cellHeight, kids[i].localPosition.z);
        }
    }
}

public class UITable : UIWidgetContainer
{
    public int columns;
    int placed_ = -1;

    protected void Update() { if (ActiveChildren().Count != placed_) Reposition(); }

    // Cells as big as the largest child, filled row by row (one row when columns is 0), top-left aligned.
    public void Reposition()
    {
        List<Transform> kids = ActiveChildren();
        placed_ = kids.Count;
        Bounds[] b = new Bounds[kids.Count];
        float w = 0f, h = 0f;
        for (int i = 0; i < b.Length; i++)
        {
            b[i] = NGUIMath.CalculateRelativeWidgetBounds(kids[i]);
            w = Math.Max(w, b[i].size.x); h = Math.Max(h, b[i].size.y);
        }
        for (int i = 0; i < b.Length; i++)
        {
            int c = columns > 0 ? i % columns : i, r = columns > 0 ? i / columns : 0;
            kids[i].localPosition = new Vector3(c * w - b[i].min.x, -r * h - b[i].max.y, kids[i].localPosition.z);
        }
    }
}

public class UIScrollView : MonoBehaviour
{
    // Nothing scrolls headless: the content is always shown from its start.
    public void ResetPosition() { }
}

public static class NGUIMath
{
    // The extent of the active widgets under trans (itself included), in trans's space; zero if none.
    public static Bounds CalculateRelativeWidgetBounds(Transform trans)
    {
        Bounds b = new Bounds();
        bool any = false;
        foreach (UIWidget w in trans.GetComponentsInChildren<UIWidget>())
        {
            Vector3 o = Vector3.zero;
            for (Transform t = w.transform; t != trans && t != null; t = t.parent) o += t.localPosition;
            Vector2 f = UIWidget.PivotOffset(w.pivot);
            Vector3 lo = new Vector3(o.x - f.x * w.width, o.y - f.y * w.height, o.z);
            if (!any) b = new Bounds(lo, Vector3.zero);
            any = true;
            b.Encapsulate(lo);
            b.Encapsulate(lo + new Vector3(w.width, w.height, 0f));
        }
        return b;
    }
}

[RequireComponent(typeof(UIWidget))]
public class EnvelopContent : MonoBehaviour
{
    public Transform targetRoot;

    // Sizes this object's widget to the content's bounds.
    public void Execute()
    {
        if (targetRoot == null) return;
        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(targetRoot);
        UIWidget w = GetComponent<UIWidget>();
        w.width = (int)Math.Ceiling(b.size.x);
        w.height = (int)Math.Ceiling(b.size.y);
    }
}

public class UIFollowTarget : MonoBehaviour
{
    public Transform target;
}
