/*
 * Tests HttpService and the AMF helpers against an HttpListener on a free local port, whose loop
 * decodes each request body as an AMF object, records it and writes back whatever reply_ returns.
 * The constructor boots the host in a fresh temporary folder, starts the listener and its loop,
 * and registers new QueueManager and HttpService singletons. Each test runs the Init phase itself,
 * after adding any singleton it also needs. Dispose closes the listener, drops the singletons and
 * resets the static AUTH_BASE_URL for later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using BackendStandIn;
using Interlace.Amf;
using TelnoFen;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft;
using TelnoFen.Utils;
using UnityEngine;
using Xunit;
using static TestFrames;

public class HttpServiceTests : IDisposable
{
    readonly HttpListener listener_ = new HttpListener();
    readonly int port_;
    readonly string folder_ = Path.Combine(Path.GetTempPath(), "http-tests-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Added to on the listener's loop and read by the test, hence the lock when adding.
    /// </summary>
    readonly List<AmfObject> requests_ = new List<AmfObject>();
    Func<AmfObject, AmfObject> reply_;
    HttpService httpService_;

    public HttpServiceTests()
    {
        Host.Boot(Path.Combine(folder_, "res"), Path.Combine(folder_, "run"));
        port_ = Backend.FreePort();
        listener_.Prefixes.Add("http://127.0.0.1:" + port_ + "/");
        listener_.Start();
        _ = Serve();
        SingletonManager.Dispose();
        SingletonManager.Init("test");
        AddEvents();
        SingletonManager.Add<QueueManager>(false);
        httpService_ = SingletonManager.Add<HttpService>(false);
    }

    public void Dispose()
    {
        listener_.Close();
        SingletonManager.Dispose();
        ServerConfig.AUTH_BASE_URL = "127.0.0.1:8040";
    }

    /// <summary>
    /// Serves one request at a time, awaiting the next context only after the previous response is
    /// closed; GetContextAsync throws once the listener is closed, which ends the loop.
    /// </summary>
    async Task Serve()
    {
        while (listener_.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener_.GetContextAsync(); }
            catch (Exception) { return; }
            var body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            var request = AmfHelper.ReadObject(body.ToArray());
            lock (requests_) requests_.Add(request);
            byte[] bytes = AmfHelper.Write(reply_(request));
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    /// <summary>
    /// Alternating keys and values: Amf("status", 0, "answer", "pong") gives status 0 and answer
    /// pong; every key must be a string.
    /// </summary>
    static AmfObject Amf(params object[] pairs)
    {
        var data = new StringDic();
        for (int i = 0; i < pairs.Length; i += 2)
            data[(string)pairs[i]] = pairs[i + 1];
        return AmfHelper.CreateAmfObject(data);
    }

    [Fact]
    public void SessionCommandGoesToTheAuthUrlWithTheSessionFieldsAndCompletesOnTheMainThread()
    {
        ServerConfig.AUTH_BASE_URL = "127.0.0.1:" + port_;
        var sessionManager = SingletonManager.Add<SessionManager>(false);
        SingletonManager.InitiatePhase(TelnoFen.Infrastructure.SingletonManagerCore.SingletonPhase.Init);
        sessionManager.SetSesstionUser(7, "sid-7");
        reply_ = request => Amf("status", 0, "answer", "pong");
        int completedOn = -1;

        HttpCommandTask task = httpService_.Send("ping");
        task.Completed += (s, e) => completedOn = Environment.CurrentManagedThreadId;
        Assert.True(Pump(() => completedOn != -1));

        // Completed ran on the test's own thread, the one pumping the frames.
        Assert.Equal(Environment.CurrentManagedThreadId, completedOn);
        Assert.True(task.success);
        Assert.Equal(0, task.status);
        Assert.True(AmfHelper.TryGet(task.responseAmf, "answer", out string answer) && answer == "pong");
        var sent = requests_[0].Properties;
        Assert.Equal("ping", sent["cmd"]);
        Assert.Equal(7, sent["user_id"]);
        Assert.Equal("sid-7", sent["sid"]);
        // Rebuilds the signature: every sent key except sig, sorted ordinally, written as
        // key=value with no separator and invariant formatting, then AuthServerKeys.SECRET is
        // appended and MD5 taken. With only cmd, sid and user_id this would hash
        // cmd=pingsid=sid-7user_id=7 followed by the secret.
        var keys = new List<string>(sent.Keys);
        keys.Remove("sig");
        keys.Sort(StringComparer.Ordinal);
        string signed = "";
        foreach (string key in keys)
            signed += key + "=" + Convert.ToString(sent[key], System.Globalization.CultureInfo.InvariantCulture);
        Assert.Equal(Hashing.CreateMD5(signed + AuthServerKeys.SECRET), sent["sig"]);
    }

    [Fact]
    public void ErrorStatusGoesToErrorListenersOrElseToUnhandledErrorAndStillCompletes()
    {
        SingletonManager.InitiatePhase(TelnoFen.Infrastructure.SingletonManagerCore.SingletonPhase.Init);
        reply_ = request => Amf("status", 601, "error", "expired");
        var unhandled = new List<ErrorEventArguments>();
        httpService_.UnhandledError += (s, e) => unhandled.Add(e);
        string url = "http://127.0.0.1:" + port_ + "/realm";

        // handled has an Error listener and ignored has none; both go to an explicit URL instead
        // of AUTH_BASE_URL.
        HttpCommandTask handled = httpService_.Send(httpService_.BuildRequest("servers"), url);
        ErrorEventArguments error = null;
        bool handledCompleted = false;
        handled.Error += (s, e) => error = e;
        handled.Completed += (s, e) => handledCompleted = true;
        HttpCommandTask ignored = httpService_.Send(httpService_.BuildRequest("servers"), url);
        bool ignoredCompleted = false;
        ignored.Completed += (s, e) => ignoredCompleted = true;
        Assert.True(Pump(() => handledCompleted && ignoredCompleted));

        Assert.False(handled.success);
        Assert.Equal(601, handled.status);
        Assert.Equal(601, error.ErrorCode);
        Assert.Equal("expired", error.Message);
        // Only the task without an Error listener reached UnhandledError, and both still raised
        // Completed.
        Assert.Single(unhandled);
        Assert.Equal(601, unhandled[0].ErrorCode);
    }

    [Fact]
    public void AddressNobodyAnswersReportsWwwErrorAndStillCompletes()
    {
        SingletonManager.InitiatePhase(TelnoFen.Infrastructure.SingletonManagerCore.SingletonPhase.Init);
        var unhandled = new List<ErrorEventArguments>();
        httpService_.UnhandledError += (s, e) => unhandled.Add(e);
        bool completed = false;

        // No listener sits on a freshly found free port, so the connection fails; the task gets
        // status 100500 and no response, reported through UnhandledError since it has no Error
        // listener.
        HttpCommandTask task = httpService_.Send(httpService_.BuildRequest("login"), "http://127.0.0.1:" + Backend.FreePort() + "/auth");
        task.Completed += (s, e) => completed = true;
        Assert.True(Pump(() => completed));

        Assert.False(task.success);
        Assert.Equal(100500, task.status);
        Assert.Null(task.responseAmf);
        Assert.Equal(100500, Assert.Single(unhandled).ErrorCode);
    }

    [Fact]
    public void AmfRoundTripKeepsNestedValuesAndTryGetConvertsNumbers()
    {
        var inner = Amf("name", "realm", "n", 3);
        var list = new AmfArray();
        list.DenseElements.Add(1);
        list.DenseElements.Add("two");
        list.DenseElements.Add(inner);
        // 1 << 30 is 1073741824, beyond AMF3's 29-bit integer range, so big checks that such a
        // value still reads back as an int.
        byte[] bytes = AmfHelper.Write(Amf("i", -5, "s", "text", "d", 2.5, "big", 1 << 30, "o", inner, "a", list, "none", null));

        AmfObject read = AmfHelper.ReadObject(bytes);

        Assert.True(AmfHelper.TryGet(read, "i", out int i) && i == -5);
        Assert.True(AmfHelper.TryGet(read, "s", out string s) && s == "text");
        Assert.True(AmfHelper.TryGet(read, "d", out double d) && d == 2.5);
        Assert.True(AmfHelper.TryGet(read, "big", out int big) && big == 1 << 30);
        Assert.True(AmfHelper.TryGet(read, "i", out string iText) && iText == "-5");
        Assert.True(AmfHelper.TryGet(read, "o", out AmfObject o) && (int)o.Properties["n"] == 3);
        Assert.True(AmfHelper.TryGet(read, "a", out AmfArray a));
        Assert.Equal(new object[] { 1, "two" }, new[] { a.DenseElements[0], a.DenseElements[1] });
        Assert.Equal("realm", ((AmfObject)a.DenseElements[2]).Properties["name"]);
        // A null value, a non-numeric string read as int and a null object each give false and
        // leave the default, null or 0.
        Assert.False(AmfHelper.TryGet(read, "none", out string none) || none != null);
        Assert.False(AmfHelper.TryGet(read, "s", out int notANumber) || notANumber != 0);
        Assert.False(AmfHelper.TryGet(null, "s", out string fromNull) || fromNull != null);
    }
}
