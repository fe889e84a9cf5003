/*
 * Three menu item kinds, Toggle, Action and GameState, numbered 0 to 2.
 */
using System;

namespace TelnoFen.MagicCraft
{
    public enum InGameMenuItemType
    {
        Toggle = 0,
        Action,
        GameState
    }
}
