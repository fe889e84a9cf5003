/*
 * Outcome codes Move, Swap and Error, with fixed values 0, 1 and 2.
 */
using Interlace.Amf;

namespace TelnoFen.MagicCraft.Logic
{
    public enum MoveSwapError
    {
        Move = 0,
        Swap = 1,
        Error = 2,
    }
}
