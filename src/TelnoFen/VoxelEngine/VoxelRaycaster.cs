using UnityEngine;

namespace TelnoFen.VoxelEngine
{
    /// <summary>
    /// Walks a ray through the voxel grid cell by cell and finds the first block on it.
    /// </summary>
    public class VoxelRaycaster
    {
        private VoxelManager voxelManager_;

        /// <summary>
        /// busy is the first block within maxDistance, free the cell the ray was in just before it,
        /// side the face of busy the ray entered through (free = busy + VoxelKey.Directions[side])
        /// and point where it did. Both are null when nothing is hit. Each call gives new objects.
        /// </summary>
        public bool VoxelRaycast(Vector3 origin, Vector3 direction, float maxDistance,
            out VoxelEventArgs free, out VoxelEventArgs busy, out Vector3 point, out byte side)
        {
            if (voxelManager_ == null) SingletonManager.Get(out voxelManager_);
            free = busy = null;
            point = origin;
            side = 2;
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude < 0.5f) return false;

            int[] cell = { Mathf.FloorToInt(origin.x), Mathf.FloorToInt(origin.y), Mathf.FloorToInt(origin.z) };
            float[] o = { origin.x, origin.y, origin.z }, d = { dir.x, dir.y, dir.z };
            int[] step = new int[3];
            float[] tMax = new float[3], tDelta = new float[3];
            for (int i = 0; i < 3; i++)
            {
                step[i] = d[i] > 0 ? 1 : -1;
                tDelta[i] = d[i] == 0 ? float.MaxValue : Mathf.Abs(1f / d[i]);
                float boundary = d[i] > 0 ? cell[i] + 1 - o[i] : o[i] - cell[i];
                tMax[i] = d[i] == 0 ? float.MaxValue : boundary * tDelta[i];
            }

            VoxelKey previous = new VoxelKey(cell[0], cell[1], cell[2]);
            float t = 0f;
            var wrap = new VoxelWrap();
            while (t <= maxDistance)
            {
                VoxelKey key = new VoxelKey(cell[0], cell[1], cell[2]);
                voxelManager_.GetVoxel(wrap, key);
                if (wrap.Value != 0)
                {
                    busy = new VoxelEventArgs();
                    busy.UpdateGlobal(wrap, wrap.Value, key);
                    var freeWrap = new VoxelWrap();
                    voxelManager_.GetVoxel(freeWrap, previous);
                    free = new VoxelEventArgs();
                    free.UpdateGlobal(freeWrap, freeWrap.Value, previous);
                    point = origin + dir * t;
                    return true;
                }
                previous = key;
                int axis = tMax[0] < tMax[1] ? (tMax[0] < tMax[2] ? 0 : 2) : (tMax[1] < tMax[2] ? 1 : 2);
                cell[axis] += step[axis];
                t = tMax[axis];
                tMax[axis] += tDelta[axis];
                // Entering along +axis crosses the block's negative face (odd side code).
                side = (byte)(axis * 2 + (step[axis] > 0 ? 1 : 0));
            }
            return false;
        }
    }
}
