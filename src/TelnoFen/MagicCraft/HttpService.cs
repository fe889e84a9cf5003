using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TelnoFen.Infrastructure;
using TelnoFen.Utils;

namespace TelnoFen.MagicCraft
{
    /// <summary>
    /// Sends the game's commands over HTTP: a request is an AMF3 object (cmd, the session's fields,
    /// ts and sig) posted to a url, by default the session's current server (SessionManager.luaServer),
    /// the reply an AMF3 object with status and error. Replies reach their tasks on the main thread
    /// through a Unity-thread queue.
    /// </summary>
    public class HttpService : Singleton
    {
        public event EventHandler<ErrorEventArguments> UnhandledError;

        private QueueManager queueManager_;
        private TaskQueue unityQueue_;

        public override void Init()
        {
            SingletonManager.Get(out queueManager_);
            unityQueue_ = queueManager_.AddUnityThreadQueue();
        }

        public StringDic BuildRequest(string command)
        {
            var request = new StringDic();
            SessionManager sessionManager;
            if (SingletonManager.TryGet(out sessionManager))
            {
                foreach (var pair in sessionManager.Data)
                    request[pair.Key] = pair.Value;
            }
            request[AuthServerKeys.COMMAND] = command;
            return request;
        }

        public HttpCommandTask Send(string command)
        {
            return Send(BuildRequest(command));
        }

        public HttpCommandTask Send(StringDic request)
        {
            SessionManager sessionManager;
            return Send(request, SingletonManager.TryGet(out sessionManager) ? sessionManager.luaServer : ServerConfig.AUTH_URL);
        }

        public HttpCommandTask Send(StringDic request, string url)
        {
            request[AuthServerKeys.TIMESTAMP] = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            request.Remove(AuthServerKeys.SIGNATURE);
            request[AuthServerKeys.SIGNATURE] = Sign(request);
            Log.Info("HTTP {0} to {1}", request.ContainsKey(AuthServerKeys.COMMAND) ? request[AuthServerKeys.COMMAND] : null, url);

            var task = new HttpCommandTask(this, url, AmfHelper.Write(AmfHelper.CreateAmfObject(request)));
            task.Start();
            return task;
        }

        internal void Deliver(Action action)
        {
            queueManager_.AddTask(action, unityQueue_);
        }

        internal void ReportUnhandledError(HttpCommandTask task, ErrorEventArguments args)
        {
            if (UnhandledError != null)
                UnhandledError(task, args);
        }

        /// <summary>
        /// MD5 of "key=value" of every field, ordered by key (ordinal), followed by the secret.
        /// </summary>
        private static string Sign(StringDic request)
        {
            var keys = new List<string>(request.Keys);
            keys.Sort(StringComparer.Ordinal);
            var text = new StringBuilder();
            foreach (string key in keys)
                text.Append(key).Append('=').Append(Convert.ToString(request[key], CultureInfo.InvariantCulture));
            return Hashing.CreateMD5(text.Append(AuthServerKeys.SECRET).ToString());
        }
    }
}
