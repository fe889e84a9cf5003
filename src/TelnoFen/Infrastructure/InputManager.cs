using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelnoFen.Infrastructure
{
    /// <summary>
    /// Reads the engine's input once a frame on the state's UnityEvent and turns it into events:
    /// hotkeys and key presses, number keys, the left button's hold and click, the right click and
    /// the wheel. A press of the left button is a click if it is let go within clickTime without
    /// moving more than clickDistance pixels.
    /// </summary>
    public class InputManager : Singleton
    {
        private const float clickTime = 0.3f;
        private const float clickDistance = 20f;

        private static readonly KeyCode[] keys_ = ((KeyCode[])Enum.GetValues(typeof(KeyCode))).Distinct().Where(k => k != KeyCode.None && (k < KeyCode.Mouse0 || k > KeyCode.Mouse6)).ToArray();

        private readonly List<KeyValuePair<KeyCode, EventDelegate.Callback>> hotkeys_ = new List<KeyValuePair<KeyCode, EventDelegate.Callback>>();
        private UnityEvent unityEvent_;
        private float pressTime_;
        private Vector2 pressPosition_;

        public event EventHandler<InputEventArgs> PointerHoldStart;
        public event EventHandler<InputEventArgs> PointerHoldEnd;
        public event EventHandler<InputEventArgs> PointerClicked;
        public event EventHandler<InputEventArgs> MouseRightClick;
        public event EventHandler<InputEventArgs> MouseScroll;
        public event EventHandler<InputEventArgs> ButtonPressed;
        public event EventHandler<InputEventArgs> ButtonReleased;
        public event EventHandler<InputEventArgs> ButtonAlphaReleased;

        public Vector2 PointerPosition { get; private set; }

        /// <summary>
        /// The screen point that aims: the pointer on touch screens, else the middle of the
        /// screen under the crosshair.
        /// </summary>
        public Vector3 Target
        {
            get { return CompileConstants.MOBILE ? (Vector3)PointerPosition : new Vector3(Screen.width / 2f, Screen.height / 2f, 0f); }
        }

        public override void Init()
        {
            SingletonManager.Get(out unityEvent_);
            unityEvent_.Subscribe(UnityEventType.Update, HandleUpdate);
        }

        public override void Dispose()
        {
            if (unityEvent_ != null)
            {
                unityEvent_.Unsubscribe(UnityEventType.Update, HandleUpdate);
            }
        }

        /// <summary>
        /// The callback runs on each press of the key; a key may carry several.
        /// </summary>
        public void AddHotkey(KeyCode key, EventDelegate.Callback action)
        {
            hotkeys_.Add(new KeyValuePair<KeyCode, EventDelegate.Callback>(key, action));
        }

        /// <summary>
        /// The mouse's movement this frame, for turning a held block.
        /// </summary>
        public Vector2 GetRotate()
        {
            return new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
        }

        private void HandleUpdate()
        {
            PointerPosition = Input.mousePosition;

            foreach (KeyCode key in keys_)
            {
                if (Input.GetKeyDown(key))
                {
                    Raise(ButtonPressed, new InputEventArgs());
                    foreach (KeyValuePair<KeyCode, EventDelegate.Callback> hotkey in hotkeys_.ToArray())
                    {
                        if (hotkey.Key == key)
                        {
                            hotkey.Value();
                        }
                    }
                }
                if (Input.GetKeyUp(key))
                {
                    Raise(ButtonReleased, new InputEventArgs());
                    if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9)
                    {
                        Raise(ButtonAlphaReleased, new InputEventArgs { alpha = key == KeyCode.Alpha0 ? 10 : key - KeyCode.Alpha0 });
                    }
                }
            }

            if (Input.GetMouseButtonDown(0))
            {
                pressTime_ = Time.unscaledTime;
                pressPosition_ = PointerPosition;
                Raise(PointerHoldStart, Pointer());
            }
            if (Input.GetMouseButtonUp(0))
            {
                Raise(PointerHoldEnd, Pointer());
                if (Time.unscaledTime - pressTime_ <= clickTime && Vector2.Distance(pressPosition_, PointerPosition) < clickDistance)
                {
                    Raise(PointerClicked, Pointer());
                }
            }
            if (Input.GetMouseButtonDown(1))
            {
                Raise(MouseRightClick, Pointer());
            }

            float wheel = Input.GetAxis("Mouse ScrollWheel");
            if (wheel != 0f)
            {
                Raise(MouseScroll, new InputEventArgs { scrollDelta = wheel > 0f ? 1 : -1, pointerPosition = PointerPosition });
            }
        }

        private InputEventArgs Pointer()
        {
            return new InputEventArgs { pointerPosition = PointerPosition };
        }

        private void Raise(EventHandler<InputEventArgs> handler, InputEventArgs args)
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
