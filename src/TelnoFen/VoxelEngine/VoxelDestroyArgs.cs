/*
 * Event data that holds the global VoxelKey of a destroyed voxel, set once in the constructor.
 */
using System;

namespace TelnoFen.VoxelEngine
{
    public class VoxelDestroyArgs : EventArgs
    {
        public VoxelDestroyArgs(VoxelKey globalKey)
        {
            GlobalKey = globalKey;
        }

        public VoxelKey GlobalKey { get; private set; }
    }
}
