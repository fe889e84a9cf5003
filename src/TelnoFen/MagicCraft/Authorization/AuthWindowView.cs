using TelnoFen.Infrastructure;

namespace TelnoFen.MagicCraft.Authorization
{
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
            this.inputs.Add(type, input);
            return this;
        }
    }

    public class AuthBlockController
    {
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

        public static bool GetBoolValue(AuthBlockType type)
        {
            return (bool)(values.ContainsKey(type) ? values[type] : false);
        }

        public static string GetStringValue(AuthBlockType type)
        {
            return (string)(values.ContainsKey(type) ? values[type] : string.Empty);
        }
    }
}
