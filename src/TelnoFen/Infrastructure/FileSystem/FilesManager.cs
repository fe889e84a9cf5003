using System;

namespace TelnoFen.Infrastructure.FileSystem
{
    /// <summary>
    /// Loads files over HTTP as tasks on the queues (no queue: the default one), so a task queued
    /// after a load finds its holder filled. A url is relative to defaultHosting when
    /// useDefaultHosting is set. useCache: see HttpLoadFileTask.
    /// </summary>
    public class FilesManager : Singleton
    {
        public string defaultHosting;

        private QueueManager queueManager_;
        private TaskQueue unityQueue_;

        public override void Init()
        {
            SingletonManager.Get(out queueManager_);
            unityQueue_ = queueManager_.AddUnityThreadQueue();
        }

        public FileHolder AddLoadTextTask(string url, TaskQueue queue, bool useDefaultHosting, bool useCache = false)
        {
            return AddLoadTask(url, FileType.Text, queue, useDefaultHosting, useCache);
        }

        public FileHolder AddLoadAmfArrayTask(string url, TaskQueue queue, bool useDefaultHosting, bool useCache)
        {
            return AddLoadTask(url, FileType.AmfArray, queue, useDefaultHosting, useCache);
        }

        public FileHolder AddLoadBundleTask(string url, TaskQueue queue, bool useDefaultHosting, bool useCache = false)
        {
            return AddLoadTask(url, FileType.Bundle, queue, useDefaultHosting, useCache);
        }

        public FileHolder AddLoadTask(string url, FileType type, TaskQueue queue, bool useDefaultHosting, bool useCache = false)
        {
            var holder = new FileHolder();
            string address = useDefaultHosting ? defaultHosting + url : url;
            queueManager_.AddTask(new HttpLoadFileTask(holder, address, type, useCache, this), queue);
            return holder;
        }

        /// <summary>
        /// Runs the action on the main thread with the next queue pump; callable from any thread.
        /// </summary>
        internal void Deliver(Action action)
        {
            queueManager_.AddTask(action, unityQueue_);
        }
    }
}
