using System;
using System.Collections.Generic;
using System.Linq;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.Logic;
using TelnoFen.MagicCraft.Managers;
using TelnoFen.MagicCraft.Models;
using TelnoFen.VoxelEngine;
using UnityEngine;

namespace TelnoFen.MagicCraft
{
    /// <summary>
    /// The loot lying on the island. New loot falls until it rests on a block; the player picks it
    /// up by walking over it when the panel or backpack has room. LootStatusChanged reports each
    /// spawn, each move to rest and each pickup.
    /// </summary>
    public class LootManager
    {
        public const float PickupDistance = 1.5f;
        public const float PickupDelay = 1.5f;
        public const float FallSpeed = 5f;

        public event EventHandler<LootEventArgs> LootStatusChanged;

        private readonly Dictionary<LootItem, ArtikulItemView> items_ = new Dictionary<LootItem, ArtikulItemView>();
        private int nextId_ = 1;
        private readonly SlotManager slotManager_;
        private readonly CameraManager cameraManager_;
        private readonly VoxelManager voxelManager_;

        public LootManager()
        {
            SingletonManager.Get(out slotManager_);
            SingletonManager.Get(out cameraManager_);
            SingletonManager.Get(out voxelManager_);
            SingletonManager.Get<UnityEvent>().Subscribe(UnityEventType.Update, Update);
        }

        /// <summary>
        /// Spawns loot and reports it; loot dropped by the player waits PickupDelay seconds before
        /// it can be picked up again. Artikul 0 (a block that leaves nothing) spawns nothing.
        /// </summary>
        public void SpawnLoot(ushort artikulId, Vector3 position, string fromRef, VoxelKey? sourceKey, int count, bool fromCraft, bool forUnet)
        {
            if (artikulId == 0 || count <= 0)
            {
                return;
            }
            var item = new LootItem(artikulId, position, nextId_++)
            {
                count = count,
                idFrom = fromRef,
                sourceVoxelGlobalKey = sourceKey,
                spawnFromCraft = fromCraft,
                spawnForUnet = forUnet,
                pickupTime = Time.time + (sourceKey == null && !forUnet ? PickupDelay : 0f),
            };
            AddView(item);
            Report(LootEventType.SpawnLoot, item);
        }

        /// <summary>
        /// Shows the loot the server keeps (SlotManager.loot) that is not shown yet.
        /// </summary>
        public void SpawnInitialLootItems()
        {
            foreach (var item in slotManager_.loot)
            {
                nextId_ = Math.Max(nextId_, item.Id + 1);
                if (!items_.Keys.Any(i => i.Id == item.Id))
                {
                    AddView(item);
                }
            }
        }

        private void AddView(LootItem item)
        {
            ArtikulsEntries entry;
            ContentMap.Artikuls.TryGetValue(item.articulId, out entry);
            item.GameObject = new GameObject("Loot " + item.Id);
            item.GameObject.transform.position = item.position;
            item.falling = true;
            items_.Add(item, new ArtikulItemView(item.GameObject.transform, entry));
        }

        private void Update()
        {
            if (cameraManager_.PlayerCamera == null)
            {
                return;
            }
            Vector3 feet = cameraManager_.PlayerCamera.transform.position + Vector3.down * ContentMap.ClientSettings.playerCameraHeight;
            foreach (var item in items_.Keys.ToList())
            {
                if (item.falling)
                {
                    Fall(item);
                }
                if (Time.time >= item.pickupTime && Vector3.Distance(item.GameObject.transform.position, feet) <= PickupDistance)
                {
                    TryTake(item);
                }
            }
        }

        /// <summary>
        /// Moves the loot down while the block under it is empty; at rest it sits in the middle of
        /// its cell, and a new resting place is reported as a move.
        /// </summary>
        private void Fall(LootItem item)
        {
            Vector3 position = item.GameObject.transform.position;
            VoxelWrap voxel = VoxelWrap.Get();
            voxelManager_.GetVoxel(voxel, new VoxelKey(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.y) - 1, Mathf.FloorToInt(position.z)));
            bool solid = voxel.parent == null || voxel.Value != 0;
            VoxelWrap.Release(voxel);
            if (!solid && position.y > 0.5f)
            {
                position.y -= FallSpeed * Time.deltaTime;
                item.GameObject.transform.position = position;
                return;
            }
            position.y = Mathf.FloorToInt(position.y) + 0.5f;
            item.GameObject.transform.position = position;
            item.falling = false;
            if (position != item.position)
            {
                item.position = position;
                Report(LootEventType.MoveLoot, item);
            }
        }

        private void TryTake(LootItem item)
        {
            SlotModel slot;
            if (!slotManager_.GetFirstAvalibleSlot(SlotLogic.Panel, SlotLogic.Backpack, item.articulId, item.count, out slot))
            {
                return;
            }
            items_[item].Dispose();
            items_.Remove(item);
            slotManager_.loot.Remove(item);
            Report(LootEventType.TakeLoot, item);
            UnityEngine.Object.Destroy(item.GameObject);
        }

        private void Report(LootEventType type, LootItem item)
        {
            if (LootStatusChanged != null)
                LootStatusChanged(this, new LootEventArgs(type) { loot = item, itemPosition = item.GameObject.transform.position });
        }
    }
}
