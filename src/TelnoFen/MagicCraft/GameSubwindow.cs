using UnityEngine;

namespace TelnoFen.MagicCraft
{
    /// <summary>
    /// A page of a window; SubwindowManager shows one page at a time by switching the container
    /// the page sets.
    /// </summary>
    public abstract class GameSubwindow
    {
        protected GameObject container;

        public virtual void Show()
        {
            container.SetActive(true);
        }

        public virtual void Hide()
        {
            container.SetActive(false);
        }
    }
}
