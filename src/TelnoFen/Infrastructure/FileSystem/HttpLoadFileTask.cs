/*
 * Start fires DownloadAsync without waiting for it; the download goes on off the main thread and,
 * on success or failure, hands its result to FilesManager.Deliver so Finish runs on the main
 * thread. Finish updates or reads the cache, reports a failure, or fills the holder, then marks
 * the task loaded at progress 1 and completes it. Dispose cancels the token, which ends a pending
 * download and makes Finish return without touching the holder.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TelnoFen.Utils;
using UnityEngine;

namespace TelnoFen.Infrastructure.FileSystem
{
    /// <summary>
    /// Gets its address over HTTP and fills the holder on the main thread, decoded as the file type
    /// asks. With useCache a copy is kept under persistentDataPath/cache and used when the download
    /// fails. A failure with no copy is told to the player (ErrorCode.DownloadFile) and completes
    /// the task with the holder left empty.
    /// </summary>
    public class HttpLoadFileTask : LoadFileTask
    {
        /// <summary>
        /// One client serves every task.
        /// </summary>
        private static readonly HttpClient client_ = new HttpClient();

        private readonly FilesManager filesManager_;
        private readonly FileType type_;
        private readonly bool useCache_;
        private readonly CancellationTokenSource cancel_ = new CancellationTokenSource();

        public HttpLoadFileTask(FileHolder file, string address, FileType type, bool useCache, FilesManager filesManager)
            : base(file)
        {
            filesManager_ = filesManager;
            type_ = type;
            useCache_ = useCache;
            SetAddress(address);
            Init();
        }

        public override void Start()
        {
            base.Start();
            Log.Info("Load {0}", Address);
            _ = DownloadAsync();
        }

        public override void Dispose()
        {
            cancel_.Cancel();
        }

        private async Task DownloadAsync()
        {
            byte[] bytes = null;
            string error = null;
            try
            {
                // ConfigureAwait(false) may resume on a pool thread, so the result goes through
                // Deliver instead of reaching the holder here.
                bytes = await client_.GetByteArrayAsync(Address, cancel_.Token).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Any error, cancellation too, leaves bytes null and keeps its message.
                error = e.Message;
            }
            filesManager_.Deliver(() => Finish(bytes, error));
        }

        private void Finish(byte[] bytes, string error)
        {
            if (cancel_.IsCancellationRequested)
                return;
            // The copy mirrors the URL's path: a path /data/items.amf is stored as
            // cache/data/items.amf under persistentDataPath.
            string cachePath = useCache_ ? Path.Combine(Application.persistentDataPath, "cache", new Uri(Address).AbsolutePath.TrimStart('/')) : null;
            if (bytes != null && cachePath != null)
            {
                // A fresh download always replaces the copy.
                Directory.CreateDirectory(Path.GetDirectoryName(cachePath));
                System.IO.File.WriteAllBytes(cachePath, bytes);
            }
            else if (bytes == null && cachePath != null && System.IO.File.Exists(cachePath))
            {
                Log.Warning("Load {0} failed ({1}), the cached copy is used", Address, error);
                bytes = System.IO.File.ReadAllBytes(cachePath);
            }
            // The dialogue shows only when a DialogueManager is registered; the task still
            // completes, with an error.
            if (bytes == null)
            {
                DialogueManager dialogueManager;
                if (SingletonManager.TryGet(out dialogueManager))
                    dialogueManager.HandleError(TelnoFen.Server.Input.ErrorCode.DownloadFile, " " + Address);
                CompleteWithError(Address + ": " + error, (int)TelnoFen.Server.Input.ErrorCode.DownloadFile);
                return;
            }
            File.loadedBytes = bytes;
            // ReadArray gives null when the bytes hold no array, so loadedAmfArray may be null
            // while Loaded is still set.
            if (type_ == FileType.Text)
                File.loadedText = Encoding.UTF8.GetString(bytes);
            else if (type_ == FileType.AmfArray)
                File.loadedAmfArray = AmfHelper.ReadArray(bytes);
            else if (EnumUtils.Contains(FileType.IsBundle, type_))
                File.loadedAssetBundle = AssetBundle.LoadFromMemory(bytes);
            // The holder is filled before Complete, so the queue's next task finds it.
            Loaded = true;
            ReportProgress(1);
            Complete();
        }
    }
}
