/*
 * Integer constants: the ArtikulTypeId value for buildings, and BuildingType codes for three
 * building kinds.
 */
using System;

namespace TelnoFen.MagicCraft.Managers
{
    public static class ArtikulTypeId
    {
        public const  Int32 Building = 2;
    }

    /// <summary>
    /// Const values are compiled into callers, so changing one needs those callers rebuilt.
    /// </summary>
    public static class BuildingType
    {
        public const Int32 WorkBench = 1;
        public const Int32 Stove     = 2;
        public const Int32 Reactor   = 3;
    }
}
