using System;
using System.Collections.Generic;

namespace TelnoFen.Infrastructure
{
    /// <summary>
    /// Owners ask for the pointer to be free for the UI or taken for aiming. It is free while any
    /// owner asks for it free, and also while no owner asks to take it, as at start.
    /// </summary>
    public class CursorManager : Singleton
    {
        private readonly Dictionary<object, bool> requests_ = new Dictionary<object, bool>();

        public CursorManager()
        {
            Visible = true;
        }

        public bool Visible { get; private set; }

        public event EventHandler<BoolEventArguments> VisibleChanged;

        public void SetVisiblePlease(object owner, bool visible)
        {
            requests_[owner] = visible;
            Refresh();
        }

        /// <summary>
        /// Withdraws the owner's request.
        /// </summary>
        internal void Release(object owner)
        {
            requests_.Remove(owner);
            Refresh();
        }

        private void Refresh()
        {
            bool value = requests_.ContainsValue(true) || !requests_.ContainsValue(false);
            if (value == Visible)
            {
                return;
            }
            Visible = value;
            if (VisibleChanged != null)
            {
                VisibleChanged(this, new BoolEventArguments(value));
            }
        }
    }
}
