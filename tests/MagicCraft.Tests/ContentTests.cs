/*
 * Exercises ContentManager's download-and-parse cycle against a test backend. Each test boots the
 * host on its own temporary run folder and registers a fresh set of singletons, with FilesManager
 * pointed at the backend. It then calls Load and pumps frames until the Loaded counter reaches a
 * running total. Assertions read the parsed tables through the static ContentMap and
 * Localisations, and count the backend's logged requests to tell a real fetch from a reuse.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using BackendStandIn;
using TelnoFen;
using TelnoFen.Infrastructure;
using TelnoFen.Infrastructure.FileSystem;
using TelnoFen.Infrastructure.SingletonManagerCore;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Content;
using UnityEngine;
using Xunit;
using static TestFrames;

/// <summary>Content loading through ContentManager against the backend stand-in on a free port.</summary>
public class ContentTests : IDisposable
{
    /// <summary>
    /// Requests are logged as method plus path; the language code in the package name shows which
    /// language was fetched.
    /// </summary>
    const string PACKAGE_EN = "GET deploy/7/deploy_7_en_hd.amf3";
    const string PACKAGE_RU = "GET deploy/7/deploy_7_ru_hd.amf3";

    readonly Backend backend_ = Backend.Start(0, Backend.DefaultDataFolder);
    ContentManager content_;
    /// <summary>
    /// Never reset during a test, so every count given to LoadAndWait is a running total: 1, then
    /// 2, then 3.
    /// </summary>
    int loaded_;

    void Boot(bool withUi = false)
    {
        // A new GUID folder per boot means the only cached copy a test can find is one it
        // downloaded itself.
        string run = Path.Combine(Path.GetTempPath(), "content-tests", Guid.NewGuid().ToString("N"));
        Host.Boot(Path.Combine(AppContext.BaseDirectory, "Resources"), run);
        NotObsolete();
        Host.Language = SystemLanguage.English;
        Localisations.Init();
        RuntimePersistanceManager.Init();
        // The version the build check compares against: a build 1.0.1 for this platform counts as
        // newer than this 1.0.0.
        DataStorage.version = "1.0.0";
        SingletonManager.Dispose();
        SingletonManager.Init("test");
        AddEvents();
        SingletonManager.Add<QueueManager>(false);
        // Add returns the instance, so the download address is set before the Init phase runs.
        SingletonManager.Add<FilesManager>(false).defaultHosting = backend_.Url;
        if (withUi)
        {
            SingletonManager.Add<NGUIManager>(false);
            SingletonManager.Add<PrefabsManager>(false);
            SingletonManager.Add<CursorManager>(false);
            SingletonManager.Add<WindowsManager>(false);
            SingletonManager.Add<LoadingScreenManager>(true);
            SingletonManager.Add<DialogueManager>(false);
        }
        content_ = SingletonManager.Add<ContentManager>(true);
        SingletonManager.InitiatePhase(SingletonPhase.Init);
        content_.Loaded += (sender, e) => loaded_++;
    }

    public void Dispose()
    {
        backend_.Stop();
        SingletonManager.Dispose();
        NotObsolete();
    }

    /// <summary>
    /// expectedLoads is the running total of Loaded events, not the number of loads added by this
    /// call.
    /// </summary>
    void LoadAndWait(int expectedLoads)
    {
        content_.Load();
        Assert.True(Pump(() => loaded_ == expectedLoads), "content not loaded");
    }

    int Requests(string request) => backend_.State.CountRequests(request);

    static bool Shows(string text) =>
        Host.Roots.SelectMany(root => root.GetComponentsInChildren<UILabel>()).Any(label => label.text == text);

    [Fact]
    public void Load_FillsTheTables_RaisesLoaded_AndHandsTheTextsToLocalisations()
    {
        Boot();
        // Adds a second skill row for artikul 11, so its loaded skills must be the data folder's
        // mining followed by this digging, in that order.
        backend_.State.Tables["artikul_skills"].AsArray().Add(JsonNode.Parse("{\"artikul_id\": 11, \"skill_id\": \"digging\", \"value\": 1}"));
        LoadAndWait(1);

        Assert.Equal(1, Requests("GET versions.info"));
        Assert.Equal(1, Requests(PACKAGE_EN));
        Assert.Equal("content/atlases/voxels", ContentMap.Atlases[6].GetFullBundlePath());
        Assert.Equal("content/islands/island_1.map", ContentMap.Islands[1].GetFullClientMapPath());
        Assert.Equal("Pickaxe", ContentMap.Artikuls[11].title);
        Assert.Equal(1, ContentMap.Artikuls[11].instrument_id);
        Assert.Equal(8, ContentMap.Voxels[4].logic_flags & 8);
        Assert.Equal(4, ContentMap.RecipeItems.Values.Count(item => item.recipe_id == 3));
        Assert.Equal(new[] { "mining", "digging" }, ContentMap.ArtikulSkills.Values.Where(skill => skill.artikul_id == 11).Select(skill => skill.skill_id));
        Assert.Equal(5, ContentMap.ClientSettings.ChatReconnectDelay);
        Assert.Equal(3.5f, ContentMap.ClientSettings.interactionMeleeCombatDistance);
        // voxel_settings comes as rows of id and string value.
        Assert.Equal(-10.5f, ContentMap.VoxelSettings.DeathHeight);
        Assert.Equal("Coal", ContentMap.FuelTypes["coal"].title);
        Assert.Equal("Loading...", Localisations.Get("UI_Loading"));
        Assert.False(ContentManager.Obsolete);
    }

    [Fact]
    public void LoadAgain_OnlyReports_UntilClearFetchesAgain()
    {
        Boot();
        LoadAndWait(1);

        // A second Load without Clear raises Loaded at once (checked without pumping) and sends no
        // new package request.
        content_.Load();
        Assert.Equal(2, loaded_);
        Assert.Equal(1, Requests(PACKAGE_EN));

        content_.Clear();
        LoadAndWait(3);
        Assert.Equal(2, Requests("GET versions.info"));
        Assert.Equal(2, Requests(PACKAGE_EN));
    }

    [Fact]
    public void NewerBuildForThisPlatform_MarksTheClientObsolete()
    {
        Boot();
        backend_.State.Builds.Add(new BuildInfo { pf = "android", build = "2.0.0", url = "{base}download/android2" });
        LoadAndWait(1);
        Assert.False(ContentManager.Obsolete);

        // 1.0.1 for this platform beats the 1.0.0 set in Boot, so after Clear and a reload the
        // client is obsolete, and {base} in the URL becomes the backend's address.
        backend_.State.Builds.Add(new BuildInfo { pf = CompileConstants.PLATFORM, build = "1.0.1", url = "{base}download/new" });
        content_.Clear();
        LoadAndWait(2);
        Assert.True(ContentManager.Obsolete);
        Assert.Equal(backend_.Url + "download/new", ContentManager.PlatformUrl);
    }

    [Fact]
    public void ChangeLanguage_SwitchesAndSaves_OffersTheRestart_AndTheNextLoadFetchesThatLanguage()
    {
        Boot(true);
        LoadAndWait(1);
        MethodInfo changeLanguage = typeof(ContentManager).GetMethod("ChangeLanguage", BindingFlags.Instance | BindingFlags.NonPublic);

        PersistanceManager.Get(out PersistanceUserSettings settings);

        changeLanguage.Invoke(content_, null);
        Host.Frame();
        Assert.Equal("ru", settings.lang);
        Assert.True(Shows("Restart the game to apply the changes?"));

        content_.Clear();
        LoadAndWait(2);
        Assert.Equal(1, Requests(PACKAGE_RU));
        Assert.Equal("Загрузка...", Localisations.Get("UI_Loading"));
        Assert.Equal("Кирка", ContentMap.Artikuls[11].title);

        // Any language but ru switches to ru, and ru switches to en: de gives ru, then ru gives
        // en.
        settings.lang = "de";
        changeLanguage.Invoke(content_, null);
        Assert.Equal("ru", settings.lang);
        changeLanguage.Invoke(content_, null);
        Assert.Equal("en", settings.lang);
        // Init reloads the persisted settings, so reading en again shows the last change was
        // saved, not only held in memory.
        RuntimePersistanceManager.Init();
        PersistanceManager.Get(out PersistanceUserSettings saved);
        Assert.Equal("en", saved.lang);
    }

    [Fact]
    public void FailedDownload_PackageFallsBackToItsCachedCopy_VersionsInfoHasNone()
    {
        Boot(true);
        LoadAndWait(1);

        // With en no longer served, the package is still requested (count 2), yet titles read
        // Pickaxe, so the earlier downloaded copy is used.
        backend_.State.Languages.Remove("en");
        content_.Clear();
        LoadAndWait(2);
        Assert.Equal(2, Requests(PACKAGE_EN));
        Assert.Equal("Pickaxe", ContentMap.Artikuls[11].title);

        // With the backend down, versions.info has no cached copy: the load ends in an error label
        // and Loaded stays at 2 even after ten more frames.
        backend_.Stop();
        content_.Clear();
        content_.Load();
        Assert.True(Pump(() => Host.Roots.SelectMany(root => root.GetComponentsInChildren<UILabel>()).Any(label => label.text.StartsWith(Localisations.Get("Error_DownloadFile")))), "the failed download was not told");
        Host.Frames(10);
        Assert.Equal(2, loaded_);
    }
}
