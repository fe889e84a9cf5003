// Stand-in for the game's backend (realm server): each character's island, the sync and the voxel commands.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Interlace.Amf;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.Logic;
using TelnoFen.VoxelEngine;
using UnityEngine;
using GameIsland = TelnoFen.MagicCraft.Content.Island;

namespace BackendStandIn
{
    /// <summary>
    /// A character's home island: the map (IslandMap) with the blocks changed since, kept by chunk
    /// and voxel index (the game's VoxelMath packing), and its rules (the islands row 1's
    /// changeable area, through the game's Island).
    /// </summary>
    public class IslandVoxels
    {
        public readonly SortedDictionary<int, SortedDictionary<int, (ushort value, byte rotation)>> Changes = new SortedDictionary<int, SortedDictionary<int, (ushort, byte)>>();
        public readonly GameIsland Rules = new GameIsland(ContentMap.Islands[1]);

        public ushort Value(VoxelKey key)
        {
            VoxelMath.GlobalKeyToIndex3D(key, out int chunk, out int voxel);
            return Changes.TryGetValue(chunk, out var changes) && changes.TryGetValue(voxel, out var change) ? change.value : IslandMap.Block(key.x, key.y, key.z);
        }

        public void Set(VoxelKey key, ushort value, byte rotation)
        {
            VoxelMath.GlobalKeyToIndex3D(key, out int chunk, out int voxel);
            if (!Changes.TryGetValue(chunk, out var changes))
                Changes[chunk] = changes = new SortedDictionary<int, (ushort, byte)>();
            changes[voxel] = (value, rotation);
        }
    }

    public partial class ServerState
    {
        public readonly Dictionary<string, IslandVoxels> Islands = new Dictionary<string, IslandVoxels>();

        /// <summary>The users (e-mails, data/admins.json) whose characters the sync marks as admins (main flags bit 0).</summary>
        public readonly HashSet<string> Admins = new HashSet<string>();

        public IslandVoxels IslandOf(Character character)
        {
            if (!Islands.TryGetValue(character.persId, out var island))
                Islands[character.persId] = island = new IslandVoxels();
            return island;
        }
    }

    /// <summary>
    /// sync (player: the inventory part, main [{flags}]; common {server_time}); pvp_check (common,
    /// pvp_info while a joined PvP copy runs); island_chunks_all and other_player_island_chunks
    /// {other_pers_id} (chunks: [{x, y, z, chunk {voxel index: block}, rotation {voxel index:
    /// rotation}}] of the chunks changed); create_voxel {x, y, z, artikul_id, slot, rotation} (one
    /// item of the slot becomes the block); destroy_voxel {x, y, z, loot_id};
    /// destroy_voxel_and_drop_loot {x, y, z, artikul_id, loot_id, loot_x, loot_y, loot_z} (the
    /// block's loot lies there). A change the island does not allow is REJECTED with the text
    /// "... voxel X Y Z".
    /// </summary>
    public static class IslandCommands
    {
        [Startup]
        static void ReadAdmins(Backend backend)
        {
            foreach (JsonNode email in JsonNode.Parse(File.ReadAllText(Path.Combine(backend.State.DataFolder, "admins.json"))).AsArray())
                backend.State.Admins.Add((string)email);
        }

        [Command("sync")]
        static void Sync(Command c)
        {
            Character character = c.State.CharacterOf(c);
            var player = new AmfObject();
            c.State.WriteInventory(character, player);
            player.Properties["main"] = Inventory.Rows(new[] { Inventory.Row(("flags", c.State.Admins.Contains(c.State.SessionOf(c).user.email) ? 1 : 0)) });
            c["player"] = player;
            c["common"] = Inventory.Row(("server_time", ServerState.Now));
        }

        [Command("pvp_check")]
        static void PvpCheck(Command c)
        {
            AmfObject pvp = c.State.PvpInfoOf(c.State.CharacterOf(c));
            c["common"] = Inventory.Row(("server_time", ServerState.Now));
            if (pvp != null)
                c[AuthServerKeys.PVP_INFO] = pvp;
        }

        [Command("island_chunks_all")]
        static void IslandChunksAll(Command c)
        {
            c["chunks"] = Chunks(c.State.IslandOf(c.State.CharacterOf(c)));
        }

        [Command("other_player_island_chunks")]
        static void OtherPlayerIslandChunks(Command c)
        {
            c.State.CharacterOf(c);
            if (!c.State.Characters.TryGetValue(c.Get<string>("other_pers_id") ?? string.Empty, out Character other))
                throw new CommandException(Inventory.REJECTED, "No such player");
            c["chunks"] = Chunks(c.State.IslandOf(other));
        }

        [Command("create_voxel")]
        static void CreateVoxel(Command c)
        {
            Character character = c.State.CharacterOf(c);
            IslandVoxels island = c.State.IslandOf(character);
            VoxelKey key = Key(c);
            ushort artikulId = (ushort)c.Get<int>("artikul_id");
            Check(ContentMap.Artikuls.TryGetValue(artikulId, out ArtikulsEntries artikul) && artikul.voxel_id != 0, "Not a block", key);
            Check(Changeable(island, key) && island.Value(key) == 0, "Cannot build at", key);
            PlayerInventory inventory = c.State.InventoryOf(character);
            Check(inventory.Slots.TryRemoveFromSlot(c.Get<string>("slot"), artikulId, 1), "No such block in the slot for", key);
            island.Set(key, (ushort)artikul.voxel_id, (byte)c.Get<int>("rotation"));
            if (artikul.type_id == 2 && artikul.building_id != 0)
                inventory.AddBuilding(key.ToPositionId(), artikul.building_id, key.x, key.y, key.z);
        }

        [Command("destroy_voxel")]
        static void DestroyVoxel(Command c)
        {
            Destroy(c, Key(c));
        }

        [Command("destroy_voxel_and_drop_loot")]
        static void DestroyVoxelAndDropLoot(Command c)
        {
            VoxelKey key = Key(c);
            ushort loot = LootLogic.GetLootArtikul(Destroy(c, key));
            Check(loot != 0 && loot == c.Get<int>("artikul_id"), "Other loot for", key);
            c.State.InventoryOf(c.State.CharacterOf(c)).Loot.AddLoot(c.Get<int>("loot_id"), loot, 1,
                new Vector3(c.Get<float>("loot_x"), c.Get<float>("loot_y"), c.Get<float>("loot_z")));
        }

        /// <summary>
        /// Removes the block (an unbreakable one stays); a building block's building goes with it.
        /// </summary>
        static ushort Destroy(Command c, VoxelKey key)
        {
            Character character = c.State.CharacterOf(c);
            IslandVoxels island = c.State.IslandOf(character);
            ushort value = island.Value(key);
            Check(Changeable(island, key) && value != 0, "Cannot dig at", key);
            Check(ContentMap.Voxels.TryGetValue(value, out VoxelsEntries voxel) && voxel.durability != 0, "Unbreakable", key);
            island.Set(key, 0, 0);
            c.State.InventoryOf(character).RemoveBuilding(key.ToPositionId());
            return value;
        }

        static bool Changeable(IslandVoxels island, VoxelKey key)
        {
            return key.x >= 0 && key.x < 256 && key.y >= 0 && key.y < 256 && key.z >= 0 && key.z < 256 && island.Rules.IsAllowChange(key);
        }

        static VoxelKey Key(Command c)
        {
            return new VoxelKey(c.Get<int>("x"), c.Get<int>("y"), c.Get<int>("z"));
        }

        static void Check(bool allowed, string what, VoxelKey key)
        {
            if (!allowed)
                throw new CommandException(Inventory.REJECTED, string.Format("{0} voxel {1} {2} {3}", what, key.x, key.y, key.z));
        }

        static AmfArray Chunks(IslandVoxels island)
        {
            return Inventory.Rows(island.Changes.Select(chunk =>
            {
                VoxelKey at = VoxelMath.IndexToKeyHex(chunk.Key);
                var values = new AmfObject();
                var rotations = new AmfObject();
                foreach (var change in chunk.Value)
                {
                    values.Properties[change.Key.ToString()] = (int)change.Value.value;
                    if (change.Value.rotation != 0)
                        rotations.Properties[change.Key.ToString()] = (int)change.Value.rotation;
                }
                return Inventory.Row(("x", at.x), ("y", at.y), ("z", at.z), ("chunk", values), ("rotation", rotations.Properties.Count > 0 ? rotations : null));
            }));
        }
    }
}
