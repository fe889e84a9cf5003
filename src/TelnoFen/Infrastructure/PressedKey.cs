/*
 * Static flags for modifier and space key states; Alpha is nullable, so it can also hold no value.
 */
namespace TelnoFen.Infrastructure
{
    public static class PressedKey
    {
        public static bool Alt;
        public static bool Ctrl;
        public static bool Shift;
        public static bool Space;

        internal static int? Alpha;
    }
}
