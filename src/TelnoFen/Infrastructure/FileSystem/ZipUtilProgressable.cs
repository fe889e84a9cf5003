using System;
using System.IO;
using System.Threading;
using Ionic.Zip;

namespace TelnoFen.Infrastructure.FileSystem
{
    /// <summary>
    /// Extracts a zip archive held in memory into a directory on a worker thread. Progress grows
    /// from 0 to 1 entry by entry; Completed or ErrorHappened is raised on a later Update of the
    /// state's UnityEvent, so handlers attached right after ExtractFile still get it.
    /// </summary>
    public class ZipUtilProgressable
    {
        public event EventHandler Completed;
        public event EventHandler<ErrorEventArguments> ErrorHappened;

        public float Progress
        {
            get; private set;
        }

        private volatile bool done_;
        private string error_;
        private UnityEvent unityEvent_;

        public void ExtractFile(byte[] archive, string destination)
        {
            Progress = 0f;
            done_ = false;
            error_ = null;
            SingletonManager.Get(out unityEvent_);
            unityEvent_.Subscribe(UnityEventType.Update, Report);
            new Thread(() => Extract(archive, destination)) { IsBackground = true }.Start();
        }

        private void Extract(byte[] archive, string destination)
        {
            try
            {
                using (var zip = ZipFile.Read(new MemoryStream(archive)))
                {
                    int extracted = 0;
                    foreach (ZipEntry entry in zip)
                    {
                        entry.Extract(destination, ExtractExistingFileAction.OverwriteSilently);
                        Progress = (float)++extracted / zip.Count;
                    }
                }
                Progress = 1f;
            }
            catch (Exception e)
            {
                error_ = e.Message;
            }
            done_ = true;
        }

        private void Report()
        {
            if (!done_)
            {
                return;
            }
            unityEvent_.Unsubscribe(UnityEventType.Update, Report);
            if (error_ == null)
            {
                if (Completed != null)
                    Completed(this, EventArgs.Empty);
            }
            else if (ErrorHappened != null)
            {
                ErrorHappened(this, new ErrorEventArguments(error_, -1));
            }
        }
    }
}
