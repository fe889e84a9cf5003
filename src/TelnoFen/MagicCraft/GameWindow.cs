using System;
using TelnoFen.Infrastructure;
using UnityEngine;

namespace TelnoFen.MagicCraft
{
    /// <summary>
    /// A window shown and hidden through WindowsManager.ToggleWindow. A framed window lives in a
    /// BasicWindowHierarchy frame under the UI root, built on first use of conteiner, hierarchy or
    /// SetContent; a frameless one shows its content alone. Every window starts hidden, and
    /// ViewChanged is raised after Visible has taken the new value.
    /// </summary>
    public abstract class GameWindow
    {
        /// <summary>
        /// Opening a window closes the open windows of the same group; 0 is no group.
        /// </summary>
        protected internal int exclusiveGroup;

        private readonly bool useFrame_;
        private readonly bool closeButton_;
        private BasicWindowHierarchy frame_;
        private Transform content_;
        private bool envelop_;

        protected GameWindow(bool useFrame, bool closeButton)
        {
            useFrame_ = useFrame;
            closeButton_ = closeButton;
        }

        public bool Visible { get; private set; }

        public event EventHandler<BoolEventArguments> ViewChanged;

        /// <summary>
        /// The frame; its close button toggles the window.
        /// </summary>
        protected BasicWindowHierarchy hierarchy
        {
            get
            {
                if (frame_ == null)
                {
                    PrefabsManager prefabsManager;
                    NGUIManager nguiManager;
                    SingletonManager.Get(out prefabsManager);
                    SingletonManager.Get(out nguiManager);
                    frame_ = prefabsManager.InstantiateNGUIIn<BasicWindowHierarchy>(PrefabNamesNGUI.UIBasicWindow, nguiManager.UiRoot.gameObject);
                    frame_.closeButtonWidget.gameObject.SetActive(closeButton_);
                    frame_.closeButton.gameObject.SetActive(closeButton_);
                    EventDelegate.Set(frame_.closeButton.onClick, Close);
                    frame_.dropSurface.gameObject.SetActive(false);
                    frame_.gameObject.SetActive(Visible);
                }
                return frame_;
            }
        }

        /// <summary>
        /// Where a framed window's content goes.
        /// </summary>
        protected GameObject conteiner
        {
            get { return hierarchy.container.gameObject; }
        }

        /// <summary>
        /// Puts the content into the frame (a frameless window: under the UI root) and hides it
        /// with the window. envelop sizes the frame to the content each time it is shown;
        /// dropSurface lets a slot dragged out of the window and dropped beside it go to loot.
        /// </summary>
        protected void SetContent(Transform content, bool envelop = true, bool dropSurface = false)
        {
            content_ = content;
            envelop_ = envelop;
            if (useFrame_)
            {
                SetParent(content, hierarchy.container.transform);
                hierarchy.envelopContent.targetRoot = content;
                hierarchy.dropSurface.gameObject.SetActive(dropSurface);
            }
            else
            {
                NGUIManager nguiManager;
                SingletonManager.Get(out nguiManager);
                SetParent(content, nguiManager.UiRoot.transform);
                content.gameObject.SetActive(Visible);
            }
        }

        protected static void SetParent(Transform child, Transform parent)
        {
            child.SetParent(parent, false);
            child.gameObject.layer = parent.gameObject.layer;
        }

        /// <summary>
        /// Drops the handlers of ViewChanged and of the close button.
        /// </summary>
        public virtual void Clear()
        {
            ViewChanged = null;
            if (frame_ != null)
            {
                frame_.closeButton.onClick.Clear();
            }
        }

        /// <summary>
        /// Called by WindowsManager only, so its list of open windows stays right.
        /// </summary>
        internal void SetVisible(bool visible)
        {
            Visible = visible;
            if (useFrame_)
            {
                hierarchy.gameObject.SetActive(visible);
                if (visible && envelop_)
                {
                    hierarchy.envelopContent.Execute();
                }
            }
            else if (content_ != null)
            {
                content_.gameObject.SetActive(visible);
            }
            if (ViewChanged != null)
            {
                ViewChanged(this, new BoolEventArguments(visible));
            }
        }

        protected void Close()
        {
            WindowsManager windowsManager;
            SingletonManager.Get(out windowsManager);
            if (Visible)
            {
                windowsManager.ToggleWindow(this);
            }
        }
    }
}
