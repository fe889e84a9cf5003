/*
 * Downloads saved voxel changes for an island and writes them into chunks already held by
 * VoxelManager, forwarding the HTTP progress as its own. The player's own island uses
 * "island_chunks_all"; another player's island uses "other_player_island_chunks" with
 * DataStorage.otherPlayerId. Complete is called only after every entry in the response has been
 * applied.
 */
namespace TelnoFen.MagicCraft.GameStates
{
    using TelnoFen.Infrastructure;
    using TelnoFen.VoxelEngine;
    using Interlace.Amf;

    using System;

    /// <summary>
    /// Task that gets chunks from server
    /// </summary>
    public class RequestChunksFromServerTask : ProgressableTask
    {
        private VoxelManager voxelManager_;
        private HttpService httpService_;

        /// <summary>
        /// Fixed at construction and chooses both the command and the extra parameter in Start.
        /// </summary>
        private bool isOtherPlayerIsland_;

        /// <summary>
        /// Requests player's island chunks from server
        /// </summary>
        public RequestChunksFromServerTask(bool isOtherPlayerIsland = false)
        {
            SingletonManager.Get(out httpService_);
            SingletonManager.Get(out voxelManager_);
            isOtherPlayerIsland_ = isOtherPlayerIsland;
        }

        public override void Start()
        {
            var request = isOtherPlayerIsland_ ? httpService_.BuildRequest("other_player_island_chunks") : httpService_.BuildRequest("island_chunks_all");
            if (isOtherPlayerIsland_)
            {
                request["other_pers_id"] = DataStorage.otherPlayerId;
            }

            var task = httpService_.Send(request);
            task.Progressed += (object sender, ProgressEventArguments args) =>
            {
                ReportProgress(args.Progress);
            };
            task.Completed += HandleHttpServiceServerResponse;
        }

        private void HandleHttpServiceServerResponse(object sender, EventArgs e)
        {
            var task = (HttpCommandTask)sender;

            var chunksAmf = (AmfArray)task.responseAmf.Properties["chunks"];

            // Each entry carries x, y and z for the chunk key and may hold "chunk" and "rotation"
            // objects keyed by voxel index strings. An entry is skipped when GetChunk returns null
            // or when neither object is an AmfObject.
            foreach (AmfObject chunkAndCoordAmf in chunksAmf.DenseElements)
            {
                int x = (int)chunkAndCoordAmf.Properties["x"];
                int y = (int)chunkAndCoordAmf.Properties["y"];
                int z = (int)chunkAndCoordAmf.Properties["z"];
                VoxelKey key = new VoxelKey(x, y, z);
            
                VoxelChunk chunk = this.voxelManager_.GetChunk(key);

                    object voxelDataAmf = chunkAndCoordAmf.Properties["chunk"];
                    // The as cast yields null for any value that is not an AmfObject, and that
                    // part of the entry is then skipped.
                    AmfObject voxelSparseArrayDataAmf = voxelDataAmf as AmfObject;

                    object voxelRotations = chunkAndCoordAmf.Properties["rotation"];
                    AmfObject voxelRotationsAmf = voxelRotations as AmfObject;

                    if (chunk != null && (voxelSparseArrayDataAmf != null || voxelRotationsAmf != null))
                    {
                        if (voxelSparseArrayDataAmf != null)
                        {
                            foreach (var voxelAmf in voxelSparseArrayDataAmf.Properties)
                            {   
                                var index = Int32.Parse(voxelAmf.Key);
                                // For example, a property "37" with value 5 sets voxel index 37 to
                                // block 5. Int32.Parse throws on a key that is not numeric.
                                chunk.SetVoxel(index, (ushort)(int)voxelAmf.Value, saveToDif: true, update: false, rotation: null);
                            }
                        }

                        // Rotations
                        if (voxelRotationsAmf != null)
                        {
                            foreach (var rotationAmf in voxelRotationsAmf.Properties)
                            {
                                var index = Int32.Parse(rotationAmf.Key);
                                // Runs after the block pass and passes a null block id with the
                                // rotation. For example, "37" with value 2 gives voxel 37 rotation
                                // 2; values above 255 lose their high bits in the byte cast.
                                chunk.SetVoxel(index, null, saveToDif: true, update: false, rotation: (byte)(int)rotationAmf.Value);
                            }
                        }
                    }
            }

            Complete();
        }
    }
}
