// Stand-in for the game's backend (deploy/auth/realm servers): the HTTP listener on 127.0.0.1 and the dispatch to handlers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Interlace.Amf;
using TelnoFen;
using TelnoFen.MagicCraft;

namespace BackendStandIn
{
    /// <summary>
    /// Marks a static method <c>void|Task Name(Backend backend, HttpListenerContext context, string path)</c>
    /// that answers every request whose path (without the leading '/') starts with Prefix; the
    /// longest prefix wins. Websockets too (context.AcceptWebSocketAsync).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RouteAttribute : Attribute
    {
        public readonly string Prefix;
        public RouteAttribute(string prefix) { Prefix = prefix; }
    }

    /// <summary>Marks a static method <c>void Name(Backend backend)</c> run at Start, after the data is read, before listening.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class StartupAttribute : Attribute
    {
    }

    /// <summary>
    /// The backend: POST (any path) = an AMF3 object with cmd, answered by the [Command] handler of
    /// that name with an AMF3 object (status 0 or an error status and error text; HTTP 200 always);
    /// GET = a [Route] handler, else a file under data/static. Commands run one at a time, under a
    /// lock on State. Every request is listed in State.Requests.
    /// </summary>
    public class Backend
    {
        public const int UNKNOWN_COMMAND = 404;
        public const int SERVER_ERROR = 500;

        public static string DefaultDataFolder => Path.Combine(AppContext.BaseDirectory, "data");

        static readonly Dictionary<string, MethodInfo> commands_ = new Dictionary<string, MethodInfo>();
        static readonly List<KeyValuePair<string, MethodInfo>> routes_ = new List<KeyValuePair<string, MethodInfo>>();
        static readonly List<MethodInfo> startups_ = new List<MethodInfo>();
        static bool handlersFound_;

        readonly HttpListener listener_ = new HttpListener();

        public ServerState State { get; private set; }
        public int Port { get; private set; }
        public string Url => "http://127.0.0.1:" + Port + "/";

        /// <summary>Raised by Stop, before the listener closes (for servers started at Startup).</summary>
        public event Action Stopping;

        /// <summary>Port 0 takes a free port.</summary>
        public static Backend Start(int port, string dataFolder)
        {
            FindHandlers();
            var backend = new Backend { State = new ServerState(dataFolder) };
            backend.Port = port != 0 ? port : FreePort();
            foreach (MethodInfo startup in startups_)
                startup.Invoke(null, new object[] { backend });
            backend.listener_.Prefixes.Add(backend.Url);
            backend.listener_.Start();
            _ = backend.ListenAsync();
            return backend;
        }

        public void Stop()
        {
            Stopping?.Invoke();
            listener_.Close();
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static void Respond(HttpListenerContext context, int code, byte[] body, string contentType)
        {
            context.Response.StatusCode = code;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public static void NotFound(HttpListenerContext context, string path)
        {
            Respond(context, 404, System.Text.Encoding.UTF8.GetBytes("Not found: " + path), "text/plain");
        }

        /// <summary>The file at that path under data/static, else 404.</summary>
        public void StaticFile(HttpListenerContext context, string path)
        {
            string file = Path.GetFullPath(Path.Combine(State.StaticFolder, path));
            if (file.StartsWith(State.StaticFolder, StringComparison.Ordinal) && File.Exists(file))
                Respond(context, 200, File.ReadAllBytes(file), "application/octet-stream");
            else
                NotFound(context, path);
        }

        static void FindHandlers()
        {
            lock (commands_)
            {
                if (handlersFound_)
                    return;
                handlersFound_ = true;
                var methods = typeof(Backend).Assembly.GetTypes()
                    .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic));
                foreach (MethodInfo method in methods)
                {
                    var command = method.GetCustomAttribute<CommandAttribute>();
                    if (command != null)
                        commands_.Add(command.Name, method);
                    var route = method.GetCustomAttribute<RouteAttribute>();
                    if (route != null)
                        routes_.Add(new KeyValuePair<string, MethodInfo>(route.Prefix, method));
                    if (method.GetCustomAttribute<StartupAttribute>() != null)
                        startups_.Add(method);
                }
                routes_.Sort((a, b) => b.Key.Length.CompareTo(a.Key.Length));
            }
        }

        async Task ListenAsync()
        {
            while (listener_.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener_.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                    return;
                }
                _ = Task.Run(() => HandleAsync(context));
            }
        }

        async Task HandleAsync(HttpListenerContext context)
        {
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
            try
            {
                if (context.Request.HttpMethod == "POST")
                {
                    var body = new MemoryStream();
                    await context.Request.InputStream.CopyToAsync(body).ConfigureAwait(false);
                    Respond(context, 200, AmfWriter.Serialize(Execute(path, body.ToArray())), "application/x-amf");
                    return;
                }
                State.Note("GET " + path);
                var route = routes_.FirstOrDefault(r => path.StartsWith(r.Key, StringComparison.Ordinal));
                if (route.Value != null)
                {
                    if (route.Value.Invoke(null, new object[] { this, context, path }) is Task task)
                        await task.ConfigureAwait(false);
                    return;
                }
                StaticFile(context, path);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("{0} {1}: {2}", context.Request.HttpMethod, path, e);
                try
                {
                    Respond(context, 500, System.Text.Encoding.UTF8.GetBytes(e.Message), "text/plain");
                }
                catch (Exception)
                {
                }
            }
        }

        AmfObject Execute(string path, byte[] body)
        {
            var request = AmfHelper.ReadObject(body) ?? new AmfObject();
            AmfHelper.TryGet(request, AuthServerKeys.COMMAND, out string name);
            var command = new Command(this, request);
            lock (State)
            {
                State.Note("POST " + path + " " + name);
                try
                {
                    if (name != null && commands_.TryGetValue(name, out MethodInfo handler))
                        handler.Invoke(null, new object[] { command });
                    else
                        command.Fail(UNKNOWN_COMMAND, "Unknown command: " + name);
                }
                catch (TargetInvocationException e) when (e.InnerException is CommandException)
                {
                    command.Fail(((CommandException)e.InnerException).Status, e.InnerException.Message);
                }
                catch (TargetInvocationException e)
                {
                    Console.Error.WriteLine("Command {0}: {1}", name, e.InnerException);
                    command.Fail(SERVER_ERROR, e.InnerException.Message);
                }
            }
            if (!command.Reply.Properties.ContainsKey(AuthServerKeys.STATUS))
                command[AuthServerKeys.STATUS] = 0;
            return command.Reply;
        }
    }
}
