using UnityEngine;

namespace TelnoFen.Utils.Unity
{
    public static class GameObjectExtensions
    {
        /// <summary>
        /// SetActive only when the state really changes, so a repeated call sends no
        /// enable or disable messages.
        /// </summary>
        public static void SwitchActive(this GameObject gameObject, bool active)
        {
            if (gameObject.activeSelf != active)
            {
                gameObject.SetActive(active);
            }
        }
    }
}
