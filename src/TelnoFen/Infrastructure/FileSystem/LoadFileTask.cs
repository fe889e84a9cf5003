/*
 * Base for tasks that load a file into a FileHolder. It holds the address, a Loaded flag that
 * Start resets to false, and Init, which links the holder back to this task. Init needs File to be
 * set, which the parameterless constructor leaves null.
 */
using System;
using UnityEngine;

namespace TelnoFen.Infrastructure.FileSystem
{
    public abstract class LoadFileTask : ProgressableTask, IDisposable
    {
        public string Address { get; protected set; }
        public bool Loaded { get; protected set; }
        public FileHolder File { get; protected set; }

        public LoadFileTask() { }

        public LoadFileTask(FileHolder file)
        {
            File = file;
        }

        public abstract void Dispose();

        internal void SetAddress(string fileUrl)
        {
            Address = fileUrl;
        }

        public override void Start()
        {
            Loaded = false;
        }

        protected virtual void Init()
        {
            File.fileGetter = this;
        }
    }
}
