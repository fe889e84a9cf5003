/*
 * MonoBehaviour holding the chunk whose view GameObject it sits on; VoxelChunkView's debug setup
 * assigns it.
 */
using UnityEngine;

namespace TelnoFen.VoxelEngine
{
    public class DebugView : MonoBehaviour {
	
	    public VoxelChunk chunk;
    }
}
