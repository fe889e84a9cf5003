// Stand-in for UnityEngine.Rect: an axis-aligned 2D rectangle from (x, y) with width and height.
namespace UnityEngine
{
    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public Vector2 min => new Vector2(x, y);
        public Vector2 max => new Vector2(x + width, y + height);
    }
}
