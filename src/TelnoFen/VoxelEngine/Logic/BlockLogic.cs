using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Actors;
using TelnoFen.MagicCraft.Content;
using UnityEngine;

namespace TelnoFen.VoxelEngine.Logic
{
    /// <summary>
    /// Rules of how blocks depend on each other, and of placing a block by hand: where it may go
    /// and which way it faces (never inside the player; a plant or carpet needs a block under it).
    /// </summary>
    public class BlockLogic
    {
        /// <summary>
        /// Told of every edit with update (VoxelChunk.SetVoxel): when a voxel becomes air, a plant
        /// or a carpet standing on it goes too.
        /// </summary>
        public void NotifyNeibours(VoxelChunk chunk, int voxelIndex3D)
        {
            var wrap = VoxelWrap.Get();
            chunk.GetVoxel(voxelIndex3D, wrap);
            VoxelChunk above = null;
            if (wrap.Value == 0)
            {
                chunk.GetNeighbour(wrap, VoxelMath.IndexToKeyHex(voxelIndex3D), 2);
                VoxelData data;
                MeshBuilder builder;
                chunk.settings.GetMeshData(wrap.Value, out data, out builder);
                if (wrap.Value != 0 && (builder is CrossBuilder || builder is CarpetBuilder)) above = wrap.parent;
            }
            int index = wrap.Index3D;
            VoxelWrap.Release(wrap);
            if (above != null)
            {
                above.SetVoxel(index, 0, true, true);
            }
        }

        /// <summary>
        /// Rotation per side put on (0 +x, 1 -x, 2 +y, 3 -y, 4 +z, 5 -z): the group of four whose
        /// up points along that side (VoxelMath.DirectionFromRotation).
        /// </summary>
        private static readonly byte[] sideRotations_ = { 12, 4, 0, 20, 8, 16 };

        private VoxelInteraction voxelInteraction_;
        private HandController handController_;

        public void SetVoxelInteraction(VoxelInteraction voxelInteraction)
        {
            voxelInteraction_ = voxelInteraction;
        }

        public void SetHandController(HandController handController)
        {
            handController_ = handController;
        }

        public bool CanBuildBlock(ushort voxelId, VoxelKey free, VoxelKey busy, byte side)
        {
            VoxelManager manager = SingletonManager.Get<VoxelManager>();
            VoxelWrap wrap = VoxelWrap.Get();
            manager.GetVoxel(wrap, free + VoxelKey.Directions[3]);
            bool floor = !wrap.isNull && wrap.Value != 0;
            VoxelWrap.Release(wrap);

            VoxelData data;
            MeshBuilder builder;
            manager.Settings.GetMeshData(voxelId, out data, out builder);
            if ((builder is CrossBuilder || builder is CarpetBuilder) && !floor)
                return false;

            CameraManager cameraManager;
            if (!SingletonManager.TryGet(out cameraManager) || cameraManager.PlayerCamera == null)
                return true;
            ClientSettingsEntries settings = ContentMap.ClientSettings;
            Vector3 feet = cameraManager.PlayerCamera.transform.position + Vector3.down * settings.playerCameraHeight;
            float r = settings.playerRadius;
            return !(feet.x + r > free.x && feet.x - r < free.x + 1 && feet.z + r > free.z && feet.z - r < free.z + 1
                && feet.y + settings.playerHeight > free.y && feet.y < free.y + 1);
        }

        /// <summary>
        /// Puts the block into the free cell and reports the change (VoxelInteraction.VoxelValueChanged).
        /// </summary>
        public bool BuildVoxelLogic(VoxelEventArgs free, VoxelEventArgs busy, ushort voxelId, byte side, Vector3 cameraPosition, Vector3 hitPoint)
        {
            if (free == null || free.Voxel == null || free.Voxel.parent == null)
                return false;
            byte rotation = Rotation(voxelId, free.GlobalKey, side, cameraPosition, hitPoint);
            free.Voxel.parent.SetVoxel(free.Voxel.Index3D, voxelId, true, true, rotation);
            if (voxelInteraction_ != null)
                voxelInteraction_.SendVoxelValueChanged(free);
            return true;
        }

        private byte Rotation(ushort voxelId, VoxelKey free, byte side, Vector3 cameraPosition, Vector3 hitPoint)
        {
            VoxelData data;
            SingletonManager.Get<VoxelManager>().Settings.GetVoxelData(voxelId, out data);
            VoxelsEntries entry;
            ContentMap.Voxels.TryGetValue(voxelId, out entry);
            if (data != null && data.TorchRotation)
                return sideRotations_[side % 6];
            if (entry != null && VoxelMath.GetBit((byte)entry.logic_flags, 3) && handController_ != null)
                return VoxelMath.NearestRotation(handController_.GetHandledRotation(), 24);
            if (data != null && data.ModelId == 3)
            {
                Vector3 toPlayer = cameraPosition - (free.ToVector3() + Vector3.one * 0.5f);
                toPlayer.y = 0;
                return toPlayer.sqrMagnitude > 0 ? VoxelMath.NearestRotation(Quaternion.LookRotation(toPlayer), 4) : (byte)0;
            }
            if (data != null && data.ModelId == 10 && side != 2 && (side == 3 || hitPoint.y - Mathf.FloorToInt(hitPoint.y) > 0.5f))
                return 20;
            return 0;
        }
    }
}
