// Stand-in for UnityEngine.Application, Screen, QualitySettings and their enums (headless): folders under the run folder, settable screen.
using System.IO;

namespace UnityEngine;

public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

public enum SystemLanguage
{
    Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
    Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
    Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish,
    Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
}

public class Application
{
    public static string dataPath => Path.Combine(Host.RunFolder ?? ".", "Assets");
    public static string persistentDataPath => Path.Combine(Host.RunFolder ?? ".", "persistent");
    /// <summary>
    /// A fixed string here, whereas Unity reports the version of the engine actually running.
    /// </summary>
    public static string unityVersion => "2017.4.40f1";
    /// <summary>
    /// Set only through Host, where Unity reads the device's language; Reset, run by Host.Boot,
    /// makes it English.
    /// </summary>
    public static SystemLanguage systemLanguage { get; internal set; }
    public static NetworkReachability internetReachability { get; internal set; }
    public static int targetFrameRate { get; set; }

    // Recorded in Host.OpenedUrls; nothing is opened.
    public static void OpenURL(string url) => Host.OpenedUrls.Add(url);

    // Sets Host.QuitRequested and sends OnApplicationQuit; the process keeps running.
    public static void Quit()
    {
        if (Host.QuitRequested) return;
        Host.QuitRequested = true;
        Host.SendAll(Messages.OnApplicationQuit);
    }

    internal static void Reset()
    {
        systemLanguage = SystemLanguage.English;
        internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        targetFrameRate = -1;
    }
}

public struct Resolution
{
    public int width, height;
}

public sealed class SleepTimeout
{
    public const int NeverSleep = -1, SystemSetting = -2;
}

public sealed class Screen
{
    public static int width { get; private set; }
    public static int height { get; private set; }
    public static bool fullScreen { get; set; }
    public static int sleepTimeout { get; set; }
    /// <summary>
    /// Always the same three sizes, in a new array on each read, whereas Unity lists the modes the
    /// monitor supports.
    /// </summary>
    public static Resolution[] resolutions => new[]
    {
        new Resolution { width = 800, height = 600 },
        new Resolution { width = 1280, height = 720 },
        new Resolution { width = 1920, height = 1080 }
    };

    public static void SetResolution(int width, int height, bool fullscreen)
    {
        Screen.width = width;
        Screen.height = height;
        fullScreen = fullscreen;
    }

    internal static void Reset()
    {
        SetResolution(1280, 720, false);
        sleepTimeout = SleepTimeout.SystemSetting;
    }
}

public sealed class QualitySettings
{
    public static int vSyncCount { get; set; }
}
