// Stand-in only (no Unity counterpart): the host API that runs the headless engine's frames for the player program and tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public static class Host
{
    /// <summary>
    /// Each Frame advances the clock by exactly this step whatever targetFrameRate or vSyncCount
    /// hold, whereas Unity's frame time follows the real time that passed.
    /// </summary>
    public const float FrameTime = 1f / 60f;
    internal static readonly List<GameObject> roots_ = new List<GameObject>();
    internal static readonly List<MonoBehaviour> behaviours_ = new List<MonoBehaviour>();
    internal static readonly List<Object> destroyQueue_ = new List<Object>();
    internal static readonly List<(float, Object)> delayed_ = new List<(float, Object)>();
    internal static AsyncOperation loading_;
    static float fixedTime_;

    public static event Action AfterUpdate; // after Update, before LateUpdate (tweens)
    public static event Action Resetting; // by Boot once the old objects are gone (plug-ins drop their state)

    public static string ResourcesFolder { get; private set; }
    public static string RunFolder { get; private set; }
    public static bool QuitRequested { get; internal set; }
    public static readonly List<Exception> Errors = new List<Exception>();
    public static readonly List<string> OpenedUrls = new List<string>();
    public static IEnumerable<GameObject> Roots => roots_.Where(g => !g.destroyed_).ToArray();

    public static void Boot(string resourcesFolder, string runFolder)
    {
        foreach (var g in roots_.ToArray()) DestroyNow(g);
        roots_.Clear(); behaviours_.Clear(); destroyQueue_.Clear(); delayed_.Clear();
        loading_ = null;
        foreach (var a in Resources.cache_.Values) a.destroyed_ = true;
        Resources.cache_.Clear();
        try { Resetting?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
        Time.Reset();
        fixedTime_ = 0f;
        Input.Reset();
        Screen.Reset();
        Application.Reset();
        QualitySettings.vSyncCount = 1;
        AudioSource.Played.Clear();
        QuitRequested = false;
        Errors.Clear();
        OpenedUrls.Clear();
        ResourcesFolder = Path.GetFullPath(resourcesFolder);
        RunFolder = Path.GetFullPath(runFolder);
        Directory.CreateDirectory(ResourcesFolder);
        Directory.CreateDirectory(Application.dataPath);
        Directory.CreateDirectory(Application.persistentDataPath);
        PlayerPrefs.Load();
    }

    // One frame of 1/60 s: time, Starts, FixedUpdate steps, Update, AfterUpdate, LateUpdate, network dispatch,
    // the destroy queue, scene-load completion, input edges cleared.
    public static void Frame()
    {
        Time.Advance(FrameTime);
        foreach (var b in Snapshot(-1))
            if (!b.started_ && b.awoken_ && !b.destroyed_ && b.isActiveAndEnabled)
            {
                b.started_ = true;
                Call(b, Messages.Of(b.GetType())[Messages.Start]);
            }
        while (fixedTime_ + Time.fixedDeltaTime <= Time.time + 1e-5f)
        {
            fixedTime_ += Time.fixedDeltaTime;
            Run(Messages.FixedUpdate);
        }
        Run(Messages.Update);
        Raise(AfterUpdate);
        Run(Messages.LateUpdate);
        Raise(Networking.NetLoop.Pump);
        for (int i = delayed_.Count - 1; i >= 0; i--)
            if (delayed_[i].Item1 <= Time.time) { destroyQueue_.Add(delayed_[i].Item2); delayed_.RemoveAt(i); }
        for (int i = 0; i < destroyQueue_.Count; i++) DestroyNow(destroyQueue_[i]);
        destroyQueue_.Clear();
        if (loading_ != null)
        {
            foreach (var g in roots_.ToArray()) if (!g.keep_) DestroyNow(g);
            loading_.Done();
            loading_ = null;
        }
        behaviours_.RemoveAll(b => b.destroyed_);
        Input.EndFrame();
    }

    public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

    // Runs frames until the condition holds (checked before each frame); false if maxFrames ran out.
    public static bool RunUntil(Func<bool> condition, int maxFrames)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (condition()) return true;
            Frame();
        }
        return condition();
    }

    // Down on the next frame, up on the frame after.
    public static void PressKey(KeyCode key) { Input.Set(key, true); Input.release_.Add(key); }
    public static void SetKey(KeyCode key, bool down) => Input.Set(key, down);
    public static void SetMouseButton(int button, bool down) => Input.Set(KeyCode.Mouse0 + button, down);
    public static void SetAxis(string name, float value) => Input.axes_[name] = value;
    public static void SetMousePosition(Vector3 position) => Input.mousePosition = position;
    public static NetworkReachability Reachability { get => Application.internetReachability; set => Application.internetReachability = value; }
    public static SystemLanguage Language { get => Application.systemLanguage; set => Application.systemLanguage = value; }

    public static void Pause(bool paused) => SendAll(Messages.OnApplicationPause, new object[] { paused });
    public static void Focus(bool focused) => SendAll(Messages.OnApplicationFocus, new object[] { focused });
    public static void Quit() => Application.Quit();

    internal static void SendAll(int message, object[] args = null)
    {
        foreach (var b in Snapshot(message))
            if (!b.destroyed_ && b.awoken_ && b.gameObject.activeInHierarchy) Call(b, Messages.Of(b.GetType())[message], args);
    }

    static MonoBehaviour[] Snapshot(int message) =>
        behaviours_.Where(b => !b.destroyed_ && (message < 0 || Messages.Of(b.GetType())[message] != null)).ToArray();

    static void Run(int message)
    {
        foreach (var b in Snapshot(message))
            if (b.started_ && !b.destroyed_ && b.isActiveAndEnabled) Call(b, Messages.Of(b.GetType())[message]);
    }

    static void Raise(Action a)
    {
        try { a?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
    }

    internal static void Call(MonoBehaviour b, MethodInfo m, object[] args = null)
    {
        if (m == null) return;
        try { m.Invoke(b, args); }
        catch (Exception e) { Debug.LogException(e is TargetInvocationException t ? t.InnerException : e); }
    }

    internal static void DestroyNow(Object o)
    {
        if (o.destroyed_) return;
        if (o is GameObject g)
        {
            if (g.activeInHierarchy) g.Activate(false);
            var tree = new List<GameObject>();
            Collect(g, tree);
            foreach (var x in tree)
                foreach (var c in x.comps_.ToArray())
                    if (c is MonoBehaviour m && m.awoken_ && !x.asset_) Call(m, Messages.Of(m.GetType())[Messages.OnDestroy]);
            Transform t = g.transform;
            if (t.parent_ != null) t.parent_.children_.Remove(t);
            else roots_.Remove(g);
            foreach (var x in tree)
            {
                foreach (var c in x.comps_) c.destroyed_ = true;
                x.destroyed_ = true;
            }
        }
        else if (o is Transform) Debug.LogError("Can't destroy a Transform; destroy its GameObject instead.");
        else if (o is Component c)
        {
            if (c is MonoBehaviour m && !c.go_.asset_)
            {
                m.Sleep();
                if (m.awoken_) Call(m, Messages.Of(m.GetType())[Messages.OnDestroy]);
            }
            c.go_.comps_.Remove(c);
            c.destroyed_ = true;
        }
        else o.destroyed_ = true;
    }

    static void Collect(GameObject g, List<GameObject> tree)
    {
        tree.Add(g);
        foreach (var ch in g.transform.children_) Collect(ch.go_, tree);
    }
}
