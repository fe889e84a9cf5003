// Stand-in for UnityEngine.AudioSource (headless): plays nothing; keeps its state and records what was played.
using System.Collections.Generic;

namespace UnityEngine;

public class AudioSource : Behaviour
{
    // Every clip played (by Play or PlayClipAtPoint), oldest first.
    public static readonly List<AudioClip> Played = new List<AudioClip>();

    public AudioClip clip { get; set; }
    public bool loop { get; set; }
    public float volume { get; set; } = 1f;
    public float spatialBlend { get; set; }
    public bool isPlaying { get; private set; }

    public void Play()
    {
        isPlaying = clip != null;
        if (clip != null) lock (Played) Played.Add(clip);
    }

    public void Pause() => isPlaying = false;
    public void Stop() => isPlaying = false;

    public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
    {
        if (clip != null) lock (Played) Played.Add(clip);
    }
}
