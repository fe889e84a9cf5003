/*
 * Flags enum of member modifiers, one bit each from Undefined (1) to Partial (512), so several
 * modifiers combine in one value.
 */
using System;

namespace TelnoFen.Utils
{
    [Flags]
    public enum AccessibilityFlags
    {
        Undefined = 1,
        Override  = 1 << 1,
        Abstract  = 1 << 2,
        Virtual   = 1 << 3,
        Readonly  = 1 << 4,
        Private   = 1 << 5,
        Public    = 1 << 6,
        Protected = 1 << 7,
        Static    = 1 << 8,
        Partial   = 1 << 9,
    }
}
