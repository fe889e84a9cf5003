/*
 * Holds one batch of scene state, made of actor statuses and changed voxels, which the client's
 * SCENE_STATUS_CHANGED handler reads.
 */
using UnityEngine.Networking;

namespace TelnoFen.MagicCraft.Network
{
    public class LocationStatusMessage : MessageBase
    {
        public ActorStatusMessage[] actorsStatus;
        public VoxelStateChangeMessage[] changedVoxels;

        /// <summary>
        /// Marks the batch after which the client starts syncing. Until that happens, the client
        /// also treats any voxel batch whose length is not 100 as final.
        /// </summary>
        public bool final;

        public override void Serialize(NetworkWriter writer)
        {
            Unity.GeneratedNetworkCode._WriteArrayActorStatusMessage_None(writer, actorsStatus);
            Unity.GeneratedNetworkCode._WriteArrayVoxelStateChangeMessage_None(writer, changedVoxels);
            writer.Write(final);
        }

        public override void Deserialize(NetworkReader reader)
        {
            actorsStatus = Unity.GeneratedNetworkCode._ReadArrayActorStatusMessage_None(reader);
            changedVoxels = Unity.GeneratedNetworkCode._ReadArrayVoxelStateChangeMessage_None(reader);
            final = reader.ReadBoolean();
        }
    }
}
