/*
 * Posts a ready-made AMF body in the background and turns the reply into fields that callers read
 * once the task completes. Start fires PostAsync without awaiting it. The request and the parsing
 * run off the main thread, and Finish is then queued through HttpService.Deliver, so the fields
 * are set and the events raised on the Unity-thread queue. Until Finish runs, success, status,
 * error and responseAmf keep their defaults.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Interlace.Amf;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Authorization;

namespace TelnoFen.MagicCraft
{
    /// <summary>
    /// One command posted by HttpService. It completes on the main thread, after a failure too:
    /// success only for a reply whose status is 0 (no status counts as 0). A failure keeps its
    /// status (100500 when no AMF reply came) and error text, and is raised first on Error, or on
    /// HttpService.UnhandledError when Error has no listener.
    /// </summary>
    public class HttpCommandTask : ProgressableTask
    {
        /// <summary>
        /// One static client serves every command, so all tasks share its connections.
        /// </summary>
        private static readonly HttpClient client_ = new HttpClient();

        /// <summary>
        /// Hides the base class's Error event. Code that subscribes through a ProgressableTask
        /// reference attaches to the base event, which Finish never raises.
        /// </summary>
        public new event EventHandler<ErrorEventArguments> Error;

        public bool success;
        public int status;
        public string error;
        public AmfObject responseAmf;

        private readonly HttpService httpService_;
        private readonly string url_;
        private readonly byte[] body_;

        internal HttpCommandTask(HttpService httpService, string url, byte[] body)
        {
            httpService_ = httpService;
            url_ = url;
            body_ = body;
        }

        public override void Start()
        {
            _ = PostAsync();
        }

        private async Task PostAsync()
        {
            // Starts out as the no-reply status, so any exception before a reply is read leaves it
            // in place.
            int replyStatus = AuthServerStatus.WWW_ERROR;
            string replyError = null;
            AmfObject reply = null;
            try
            {
                var content = new ByteArrayContent(body_);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/x-amf");
                using (HttpResponseMessage response = await client_.PostAsync(url_, content).ConfigureAwait(false))
                {
                    // A non-2xx answer throws here and lands in the catch, giving the default
                    // status with the exception's message.
                    response.EnsureSuccessStatusCode();
                    reply = AmfHelper.ReadObject(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
                }
                if (reply == null)
                    replyError = "No AMF object in the reply from " + url_;
                else
                {
                    AmfHelper.TryGet(reply, AuthServerKeys.STATUS, out replyStatus);
                    AmfHelper.TryGet(reply, AuthServerKeys.ERROR, out replyError);
                }
            }
            catch (Exception e)
            {
                replyError = e.Message;
            }
            // After ConfigureAwait(false) this line may run on a pool thread; Deliver moves Finish
            // onto the queue. It runs after both the normal and the failed path.
            httpService_.Deliver(() => Finish(replyStatus, replyError, reply));
        }

        private void Finish(int replyStatus, string replyError, AmfObject reply)
        {
            status = replyStatus;
            error = replyError;
            responseAmf = reply;
            // Only the status decides this, so a reply with status 0 counts as a success even when
            // it also carries error text.
            success = status == AuthServerStatus.SUCCESS;
            if (!success)
            {
                Log.Warning("HTTP command to {0} failed, status {1}: {2}", url_, status, error);
                var args = new ErrorEventArguments(error ?? "Error " + status, status);
                if (Error != null)
                    Error(this, args);
                else
                    httpService_.ReportUnhandledError(this, args);
            }
            // Progress is set to 1 before Complete, so progress listeners see 100% before
            // completion listeners run.
            ReportProgress(1);
            Complete();
        }
    }
}
