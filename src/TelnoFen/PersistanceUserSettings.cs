using System;

namespace TelnoFen
{
    /// <summary>
    /// The player's saved settings. An empty lang means the system language.
    /// </summary>
    [Serializable]
    public class PersistanceUserSettings
    {
        public string lang = string.Empty;
        public bool useSSAO;
        public float touchSensitivity = 0.1f;
    }
}
