namespace TelnoFen.MagicCraft.GameStates
{
    using TelnoFen.Infrastructure;
    using TelnoFen.Infrastructure.FileSystem;
    using System;
    using System.IO;

    using UnityEngine;

    /// <summary>
    /// Unzips stream to directory
    /// </summary>
    public class UnzipTask : ProgressableTask
    {
        private FileHolder fileHolder_;
        private UnityEvent unityEvent_;
        private ZipUtilProgressable zip_;

        public string Destination
        {
            get;
            private set;
        }

        /// <summary>
        /// Where the archive is extracted until it completes; then it is moved to Destination.
        /// </summary>
        private string PartDestination
        {
            get { return Destination + ".part"; }
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="directory"> directory inside the unpack destination, it should be without extension and special symbols</param>
        /// <param name="fileHolder"> must have Completed event which is fired on load complete.
        /// It is strongly to supply preloaded file
        /// </param>
        public UnzipTask(string directory, FileHolder fileHolder)
        {
            zip_ = new ZipUtilProgressable();
            fileHolder_ = fileHolder;

            // Destination is persistentDataPath/<archive file name without extension>/<directory>.
            // For example, an address ending "maps.zip" with directory "a" becomes
            // persistentDataPath/maps/a.
            string filename = Path.GetFileNameWithoutExtension(fileHolder_.fileGetter.Address);
            string directoryPath = Path.Combine(filename, directory);

            Destination = Path.Combine(Application.persistentDataPath, directoryPath);
        }

        public override void Start()
        {
            Log.Info("UnzipTask to directory {0}", Destination);

            var streamSource = fileHolder_.loadedBytes;


            // The folder is there only once an extraction completed: a failed or interrupted one
            // stays under the ".part" name and is extracted again.
            if (Directory.Exists(Destination))
            {
                Complete();
            }
            else
            {
                SingletonManager.Get(out unityEvent_);
                // Progress is polled each frame and stops when the archive completes.
                unityEvent_.Subscribe(UnityEventType.Update, Report);

                TelnoFen.Utils.IOUtils.DeleteDirectory(PartDestination);
                Directory.CreateDirectory(PartDestination);

                zip_.ExtractFile(streamSource, PartDestination);
                // The handlers are attached after ExtractFile is called, so they only take effect
                // if extraction completes asynchronously.
                zip_.Completed += HandleZipCompleted;
                zip_.ErrorHappened += HandleError;
            }
        }

        private void HandleZipCompleted(object sender, EventArgs e)
        {
            unityEvent_.Unsubscribe(UnityEventType.Update, Report);
            Directory.Move(PartDestination, Destination);
            Complete();
        }

        private void HandleError(object sender, ErrorEventArguments e)
        {
            unityEvent_.Unsubscribe(UnityEventType.Update, Report);
            CompleteWithError(e.Message, -1);
        }

        private void Report()
        {
            ReportProgress(zip_.Progress);
        }
    }
}
