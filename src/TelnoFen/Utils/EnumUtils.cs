using System;
using System.Numerics;

namespace TelnoFen.Utils
{
    public static class EnumUtils
    {
        /// <summary>
        /// True when value shares a bit with mask, e.g. Contains(GameStateType.UseVoxels,
        /// GameStateType.PrivateIsland).
        /// </summary>
        public static bool Contains<T>(T mask, T value) where T : struct, Enum
        {
            return (Convert.ToInt64(mask) & Convert.ToInt64(value)) != 0;
        }

        public static bool Contains(int mask, int value)
        {
            return (mask & value) != 0;
        }

        /// <summary>
        /// Parses a member name (or number); when that fails, result is defaultValue.
        /// </summary>
        public static bool TryParse<T>(string text, out T result, T defaultValue) where T : struct, Enum
        {
            if (Enum.TryParse(text, out result))
            {
                return true;
            }
            result = defaultValue;
            return false;
        }

        /// <summary>
        /// The exponent of a power of two, e.g. 4 for 16; for other values that of the highest bit.
        /// </summary>
        public static int WhatPowerOfTwo(int value)
        {
            return BitOperations.Log2((uint)value);
        }
    }
}
