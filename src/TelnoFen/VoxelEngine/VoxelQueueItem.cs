/*
 * Items are equal when they share a chunk and either their tryPassToNextQueue values match or this
 * item's value is true. background is ignored, so a.Equals(b) can differ from b.Equals(a).
 */
using System;

namespace TelnoFen.VoxelEngine {
	
	public struct VoxelQueueItem : IEquatable<VoxelQueueItem> {
		public VoxelChunk chunk;
		public bool tryPassToNextQueue;
		public bool background;

        public bool Equals(VoxelQueueItem other) {
            if (other.chunk == chunk) {
                if (other.tryPassToNextQueue == tryPassToNextQueue) {
                    return true;
                } else if (tryPassToNextQueue) {
                    return true;
                }
            }
            return false;
        }
    }

}
