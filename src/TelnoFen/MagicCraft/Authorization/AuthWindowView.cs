/*
 * Holds the block lists of each screen, the static value store that joins model and view, and the
 * view that turns a screen's list into live NGUI widgets. The model fills AuthStateSettings in
 * Init. On each state change the view discards its widgets, then clones and binds a template for
 * each block. Typed text and toggle changes land in AuthBlockController's store, where the model
 * reads them on submit.
 */
using TelnoFen.Infrastructure;

namespace TelnoFen.MagicCraft.Authorization
{
    /// <summary>
    /// One screen's title and its blocks keyed by type, so a screen holds each block type at most
    /// once.
    /// </summary>
    public class AuthStateSettings
    {
        public string title;
        public System.Collections.Generic.Dictionary<AuthBlockType, AuthBlockController> inputs;
        public AuthStateType state;

        public AuthStateSettings(AuthStateType state, string title)
        {
            this.state = state;
            this.title = title;
            this.inputs = new System.Collections.Generic.Dictionary<AuthBlockType, AuthBlockController>();
        }

        public AuthStateSettings Add(AuthBlockType type, string labelText)
        {
            AuthBlockController input = new AuthBlockController(type);
            input.labelText = labelText;
            // Dictionary.Add throws on a type already on this screen; returning this lets Init
            // chain the calls.
            this.inputs.Add(type, input);
            return this;
        }
    }

    public class AuthBlockController
    {
        /// <summary>
        /// Static, so values outlive views and screens: a login typed on sign-in is still there on
        /// the registration screen, which also has LoginField. The model's constructor clears it.
        /// </summary>
        private static System.Collections.Generic.Dictionary<AuthBlockType, object> values = new System.Collections.Generic.Dictionary<AuthBlockType, object>();

        public UnityEngine.GameObject instance;

        public UnityEngine.GameObject inputObject;

        internal string labelText;

        public AuthBlockType type;

        public AuthBlockController(AuthBlockType type)
        {
            this.type = type;
        }

        public static void Clear()
        {
            values.Clear();
        }

        public static void SetValue(AuthBlockType type, bool value)
        {
            values[type] = value;
        }

        public static void SetValue(AuthBlockType type, string value)
        {
            values[type] = value;
        }

        /// <summary>
        /// A missing type reads as false here and as an empty string below; a value of the other
        /// kind stored under the type makes the cast throw InvalidCastException.
        /// </summary>
        public static bool GetBoolValue(AuthBlockType type)
        {
            return (bool)(values.ContainsKey(type) ? values[type] : false);
        }

        public static string GetStringValue(AuthBlockType type)
        {
            return (string)(values.ContainsKey(type) ? values[type] : string.Empty);
        }
    }

    /// <summary>
    /// Builds the blocks of the model's current state (inputs, toggles, buttons, info labels) from
    /// the constructor panel's templates. Inputs and toggles write their values through
    /// AuthBlockController; buttons, and submitting an input, raise ClickHappened.
    /// </summary>
    public class AuthWindowView
    {
        private AuthWindowModel model_;
        private AuthConstructorHierarchy panel_;
        private System.Collections.Generic.List<UnityEngine.GameObject> blocks_ = new System.Collections.Generic.List<UnityEngine.GameObject>();

        public event System.EventHandler<WindowAuthViewEventArgs> ClickHappened;

        public AuthWindowView(AuthWindowModel model, AuthConstructorHierarchy panel, BasicWindowHierarchy window)
        {
            model_ = model;
            panel_ = panel;
            // The four templates stay hidden; AddBlock activates only the clones.
            panel_.inputPanel.SetActive(false);
            panel_.togglePanel.SetActive(false);
            panel_.buttonPanel.SetActive(false);
            panel_.labelPanel.SetActive(false);
        }

        public void SetState(AuthStateType state)
        {
            // Old widgets are removed first, so switching screens never stacks blocks; the grid is
            // repositioned once all new blocks exist.
            Dispose();
            AuthStateSettings settings = model_.GetSettings(state);
            panel_.title.text = settings.title;
            foreach (AuthBlockController block in settings.inputs.Values)
            {
                AddBlock(block);
            }
            panel_.grid.Reposition();
        }

        public void Dispose()
        {
            foreach (UnityEngine.GameObject block in blocks_)
            {
                // Destroy takes effect at the end of the frame, so deactivating first hides the
                // block at once.
                block.SetActive(false);
                UnityEngine.Object.Destroy(block);
            }
            blocks_.Clear();
        }

        private void AddBlock(AuthBlockController block)
        {
            AuthBlockType type = block.type;
            bool isInput = TelnoFen.Utils.EnumUtils.Contains(AuthBlockType.IsInput, type);
            bool isToggle = TelnoFen.Utils.EnumUtils.Contains(AuthBlockType.IsToggle, type);
            bool isInfo = TelnoFen.Utils.EnumUtils.Contains(AuthBlockType.IsInfo, type);
            // Input takes precedence over toggle and toggle over info; a type in none of the three
            // groups gets the button template.
            UnityEngine.GameObject template = isInput ? panel_.inputPanel : isToggle ? panel_.togglePanel : isInfo ? panel_.labelPanel : panel_.buttonPanel;

            // Cloned under the grid with worldPositionStays false, so it keeps the template's
            // local placement.
            block.instance = UnityEngine.Object.Instantiate(template, panel_.grid.transform, false);
            block.instance.name = type.ToString();
            block.instance.SetActive(true);
            // The first label, searching inactive children too, gets the block's localised text.
            block.instance.GetComponentInChildren<UILabel>(true).text = block.labelText;
            blocks_.Add(block.instance);

            if (isInput)
            {
                UIInput input = Control<UIInput>(block.instance);
                input.value = AuthBlockController.GetStringValue(type);
                // Each edit is written to the shared store at once, and submitting any input acts
                // as a click on SubmitButton.
                EventDelegate.Set(input.onChange, () => AuthBlockController.SetValue(type, input.value));
                EventDelegate.Set(input.onSubmit, () => Click(AuthBlockType.SubmitButton));
                block.inputObject = input.gameObject;
            }
            else if (isToggle)
            {
                UIToggle toggle = Control<UIToggle>(block.instance);
                toggle.value = AuthBlockController.GetBoolValue(type);
                EventDelegate.Set(toggle.onChange, () => AuthBlockController.SetValue(type, toggle.value));
                block.inputObject = toggle.gameObject;
            }
            else if (!isInfo)
            {
                UIButton button = Control<UIButton>(block.instance);
                // The closure captures this block's type, so each button reports its own type.
                EventDelegate.Set(button.onClick, () => Click(type));
                block.inputObject = button.gameObject;
            }
        }

        /// <summary>
        /// The template's control, or one added to the block when the template is a bare label.
        /// </summary>
        private static T Control<T>(UnityEngine.GameObject block) where T : UnityEngine.Component
        {
            T control = block.GetComponentInChildren<T>(true);
            return control != null ? control : block.AddComponent<T>();
        }

        private void Click(AuthBlockType type)
        {
            // With no listener the click is dropped.
            if (ClickHappened != null)
            {
                ClickHappened(this, new WindowAuthViewEventArgs(type));
            }
        }
    }
}
