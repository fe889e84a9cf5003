using UnityEngine;

namespace TelnoFen.Infrastructure
{
    public static class Vector3Utils
    {
        /// <summary>
        /// True when a and b are at most distance apart (compared squared, no square root).
        /// </summary>
        public static bool CheckIfWithinDistance(Vector3 a, Vector3 b, float distance)
        {
            return (a - b).sqrMagnitude <= distance * distance;
        }
    }
}
