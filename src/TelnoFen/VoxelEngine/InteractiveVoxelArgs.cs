/*
 * Event data for an interactive voxel: a building reference, a building type and integer world
 * coordinates. The second constructor copies X, Y and Z from the x, y and z fields of a VoxelKey,
 * so both constructors fill the same properties. All setters are private, so the values cannot
 * change after construction.
 */
using System;

namespace TelnoFen.VoxelEngine
{
    public class InteractiveVoxelArgs : EventArgs
    {
        public InteractiveVoxelArgs(
            String buildingRef,
            Int32 buildingType,
            Int32 x,
            Int32 y,
            Int32 z)
        {
            BuildingRef = buildingRef;
            BuildingType = buildingType;
            X = x;
            Y = y;
            Z = z;
        }

        public InteractiveVoxelArgs(
            String buildingRef,
            Int32 buildingType,
            VoxelKey GlobalKey)
        {
            BuildingRef = buildingRef;
            BuildingType = buildingType;
            X = GlobalKey.x;
            Y = GlobalKey.y;
            Z = GlobalKey.z;
        }

        public String BuildingRef { get; private set; }
        public Int32 BuildingType { get; private set; }
        public Int32 X { get; private set; }
        public Int32 Y { get; private set; }
        public Int32 Z { get; private set; }
    }
}
