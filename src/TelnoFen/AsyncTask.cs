using System;

namespace TelnoFen
{
    /// <summary>
    /// A reusable task: every run ends with Complete, which raises Completed again.
    /// </summary>
    public abstract class AsyncTask
    {
        public event EventHandler Completed;

        public abstract void Start();

        public void Complete()
        {
            EventHandler completed = Completed;
            if (completed != null)
            {
                completed(this, EventArgs.Empty);
            }
        }
    }
}
