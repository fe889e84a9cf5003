// Stand-in for UnityEngine's asset data holders (headless): TextAsset, Texture, Texture2D, Shader, Material, AudioClip.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine;

public class TextAsset : Object
{
    readonly byte[] bytes_;
    public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) { }
    internal TextAsset(byte[] bytes) { bytes_ = bytes; }
    public string text => Encoding.UTF8.GetString(bytes_);
    public byte[] bytes => (byte[])bytes_.Clone();
}

public class Texture : Object
{
    public virtual int width { get; set; }
    public virtual int height { get; set; }
}

public class Texture2D : Texture
{
    public Texture2D(int width, int height) { this.width = width; this.height = height; }

    // Size from a PNG header (IHDR width and height, big-endian); the pixels are not decoded.
    internal static Texture2D FromPng(byte[] png, string name)
    {
        int Read(int at) => png.Length >= at + 4 ? png[at] << 24 | png[at + 1] << 16 | png[at + 2] << 8 | png[at + 3] : 0;
        return new Texture2D(Read(16), Read(20)) { name = name };
    }
}

public class Shader : Object
{
    static readonly Dictionary<string, Shader> shaders_ = new Dictionary<string, Shader>();

    /// <summary>
    /// An unknown name gets a new Shader, stored and returned again for later calls, whereas Unity
    /// returns null for a shader it cannot find.
    /// </summary>
    public static Shader Find(string name)
    {
        lock (shaders_)
        {
            if (!shaders_.TryGetValue(name, out var s)) shaders_[name] = s = new Shader { name = name };
            return s;
        }
    }
}

public class Material : Object
{
    readonly Dictionary<string, float> floats_ = new Dictionary<string, float>();
    readonly HashSet<string> keywords_ = new HashSet<string>();

    public Material(Shader shader) { this.shader = shader; }

    public Material(Material source)
    {
        name = source.name;
        shader = source.shader;
        mainTexture = source.mainTexture;
        color = source.color;
        floats_ = new Dictionary<string, float>(source.floats_);
        keywords_ = new HashSet<string>(source.keywords_);
    }

    public Shader shader { get; set; }
    public Texture mainTexture { get; set; }
    public Color color { get; set; } = Color.white;
    public void SetFloat(string name, float value) => floats_[name] = value;
    public float GetFloat(string name) => floats_.TryGetValue(name, out float v) ? v : 0f;
    public void EnableKeyword(string keyword) => keywords_.Add(keyword);
}

public class AudioClip : Object
{
    public float length { get; internal set; }
}
