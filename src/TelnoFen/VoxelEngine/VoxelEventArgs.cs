/*
 * Mutable event data for a voxel change, refilled in place through its Update methods rather than
 * rebuilt. Update derives GlobalKey from the parent's WorldPositionMin plus the offset of the
 * local index, while UpdateGlobal takes GlobalKey directly and reads the local index from the
 * voxel.
 */
using System;

namespace TelnoFen.VoxelEngine
{
    public class VoxelEventArgs : EventArgs
    {
        public VoxelEventArgs()
        {

        }

        public UInt16 PreviousValue { get; private set; }
        public VoxelWrap Voxel { get; private set; }
        public VoxelKey GlobalKey { get; private set; }
        public UInt16 ArticulId { get; private set; }
        public Int32 LocalIndex3D { get; private set; }

        public void Update(UInt16 articulId)
        {
            ArticulId = articulId;
        }

        /// <summary>
        /// GlobalKey is recomputed only when the voxel and its parent are non-null; otherwise it
        /// keeps its earlier value.
        /// </summary>
        public void Update(VoxelWrap voxel, UInt16 previousValue, Int32 localIndex3D)
        {
            Voxel = voxel;
            if (Voxel != null && Voxel.parent != null)
                GlobalKey = voxel.parent.WorldPositionMin + VoxelMath.IndexToKeyHex(localIndex3D);
            LocalIndex3D = localIndex3D;
            PreviousValue = previousValue;
        }

        /// <summary>
        /// voxel must be non-null because its Index3D is read.
        /// </summary>
        public void UpdateGlobal(VoxelWrap voxel, UInt16 previousValue, VoxelKey globalKey)
        {
            Voxel = voxel;
            GlobalKey = globalKey;
            LocalIndex3D = voxel.Index3D;
            PreviousValue = previousValue;
        }

    }
}
