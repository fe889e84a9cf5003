/*
 * Event data holding one bool, such as CursorManager's new pointer visibility.
 */
using System;

namespace TelnoFen.Infrastructure
{
    public class BoolEventArguments : EventArgs
    {
        public bool Value;

        public BoolEventArguments(bool value)
        {
            Value = value;
        }
    }
}
