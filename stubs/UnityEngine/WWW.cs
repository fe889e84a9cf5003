// Stand-in for UnityEngine.WWW and JsonUtility (headless): real HTTP via HttpClient and file:// reads; JSON over public fields.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine;

public class WWW : IDisposable
{
    static readonly HttpClient http_ = new HttpClient();
    readonly string url_;
    volatile bool done_;
    byte[] bytes_;
    string error_;

    // file:// URLs are read at once; others are fetched with a GET in the background.
    public WWW(string url)
    {
        url_ = url;
        if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
        {
            try { bytes_ = File.ReadAllBytes("/" + url.Substring(7).TrimStart('/')); }
            catch (Exception e) { error_ = e.Message; }
            done_ = true;
            return;
        }
        Task.Run(async () =>
        {
            try
            {
                using var r = await http_.GetAsync(url);
                bytes_ = await r.Content.ReadAsByteArrayAsync();
                if (!r.IsSuccessStatusCode) error_ = $"{(int)r.StatusCode} {r.ReasonPhrase}";
            }
            catch (Exception e) { error_ = e.Message; }
            done_ = true;
        });
    }

    public string url => url_;
    public bool isDone => done_;
    public float progress => done_ ? 1f : 0f;
    public string error => done_ ? error_ : null;
    public byte[] bytes => done_ ? bytes_ ?? new byte[0] : new byte[0];
    public string text => Encoding.UTF8.GetString(bytes);

    // A clip named after the file; nothing is decoded.
    public AudioClip GetAudioClip(bool threeD, bool stream) =>
        new AudioClip { name = Path.GetFileNameWithoutExtension(new Uri(url_.Replace(" ", "%20")).AbsolutePath) };

    public void Dispose() { }
}

public class JsonUtility
{
    static readonly JsonSerializerOptions options_ = new JsonSerializerOptions { IncludeFields = true };

    public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options_);
}
