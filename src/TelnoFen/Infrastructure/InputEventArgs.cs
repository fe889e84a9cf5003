using System;
using UnityEngine;

namespace TelnoFen.Infrastructure
{
    /// <summary>
    /// One input event; a handler sets used to keep the later handlers of the same event out.
    /// </summary>
    public class InputEventArgs : EventArgs
    {
        /// <summary>
        /// The number key, 1 to 9, and 10 for the 0 key that follows 9; null for other keys.
        /// </summary>
        public int? alpha;
        /// <summary>
        /// The wheel's direction: 1 away from the player, -1 towards.
        /// </summary>
        public int scrollDelta;
        public bool used;
        public Vector2 pointerPosition;
    }
}
