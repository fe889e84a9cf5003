// Stand-in for NGUI's rects and widgets (UIRect, UIWidget, sprites, textures, labels, panels, UIRoot): sizes, alpha, depth, anchors kept as data.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    [System.Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;

        public AnchorPoint(float relative) { this.relative = relative; }

        internal void Set(Transform t, float rel, int abs) { target = t; relative = rel; absolute = abs; }
    }

    public AnchorPoint leftAnchor = new AnchorPoint(0f);
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint(0f);
    public AnchorPoint topAnchor = new AnchorPoint(1f);

    public abstract float alpha { get; set; }

    public void SetAnchor(Transform t)
    {
        SetAnchor(t == null ? null : t.gameObject, 0f, 0, 0f, 0, 1f, 0, 1f, 0);
    }

    public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
    {
        SetAnchor(go, 0f, left, 0f, bottom, 1f, right, 1f, top);
    }

    public void SetAnchor(GameObject go, float left, int leftOffset, float bottom, int bottomOffset, float right, int rightOffset, float top, int topOffset)
    {
        Transform t = go == null ? null : go.transform;
        leftAnchor.Set(t, left, leftOffset); bottomAnchor.Set(t, bottom, bottomOffset);
        rightAnchor.Set(t, right, rightOffset); topAnchor.Set(t, top, topOffset);
    }
}

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public int width = 100;
    public int height = 100;
    public int depth;
    public Color color = Color.white;
    public Pivot pivot = Pivot.Center;

    public override float alpha { get { return color.a; } set { color.a = value; } }

    // Shown when enabled, active in the hierarchy, and its alpha times every parent rect's alpha is above zero.
    public bool isVisible
    {
        get
        {
            if (!enabled || !gameObject.activeInHierarchy) return false;
            float a = alpha;
            for (Transform t = transform.parent; t != null && a > 0.001f; t = t.parent)
            {
                UIRect r = t.GetComponent<UIRect>();
                if (r != null) a *= r.alpha;
            }
            return a > 0.001f;
        }
    }

    // The pivot as fractions of the size: x 0 left .. 1 right, y 0 bottom .. 1 top.
    internal static Vector2 PivotOffset(Pivot p)
    {
        return new Vector2((int)p % 3 * 0.5f, 1f - (int)p / 3 * 0.5f);
    }
}

public abstract class UIBasicSprite : UIWidget { }

public class UISprite : UIBasicSprite
{
    public UIAtlas atlas { get; set; }
    public string spriteName;
}

public class UITexture : UIBasicSprite
{
    public Texture mainTexture;
}

public class UILabel : UIWidget
{
    public string text = "";
}

public class UIPanel : UIRect
{
    public int depth;
    float alpha_ = 1f;

    public override float alpha { get { return alpha_; } set { alpha_ = value; } }
}

public class UIRoot : MonoBehaviour
{
    // Fixed virtual screen height the UI is laid out for.
    public int activeHeight { get { return 768; } }
}
