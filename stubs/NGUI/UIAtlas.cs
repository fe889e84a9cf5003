// Stand-in for NGUI's sprite atlas: every sprite name gets its own 64x64 cell of a blank 1024x1024 texture.
using System.Collections.Generic;
using UnityEngine;

public class UISpriteData
{
    public int x;
    public int y;
    public int width;
    public int height;
}

public class UIAtlas : MonoBehaviour
{
    const int Size = 1024, Cell = 64;
    readonly Dictionary<string, UISpriteData> sprites_ = new Dictionary<string, UISpriteData>();
    Material material_;

    public Material spriteMaterial
    {
        get
        {
            if (material_ == null)
            {
                material_ = new Material(Shader.Find("Unlit/Transparent Colored"));
                material_.mainTexture = new Texture2D(Size, Size);
            }
            return material_;
        }
    }

    /// <summary>
    /// NGUI gives null for a name not in the atlas; here every name gets a cell, and the 257th name
    /// reuses the first.
    /// </summary>
    public UISpriteData GetSprite(string name)
    {
        UISpriteData s;
        if (!sprites_.TryGetValue(name, out s))
        {
            int i = sprites_.Count % (Size / Cell * Size / Cell);
            s = new UISpriteData { x = i % (Size / Cell) * Cell, y = i / (Size / Cell) * Cell, width = Cell, height = Cell };
            sprites_[name] = s;
        }
        return s;
    }
}
