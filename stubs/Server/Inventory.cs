// Stand-in for the game's backend (realm server): the player's slots, craft grids, loot, buildings, rating and the PvP island copies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Interlace.Amf;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.Data;
using TelnoFen.MagicCraft.Logic;
using TelnoFen.MagicCraft.Models;
using UnityEngine;

namespace BackendStandIn
{
    /// <summary>
    /// A character's things: slots (the game's PlayerSlotsData, with the storage group), loot (the
    /// game's PlayerLootData), what lies in each craft grid (by building ref, "" the backpack's),
    /// the buildings placed, the rating state and the PvP copy joined.
    /// </summary>
    public class PlayerInventory
    {
        public PlayerSlotsData Slots;
        public readonly PlayerLootData Loot = new PlayerLootData();
        public readonly Dictionary<string, Dictionary<int, int>> CraftGrids = new Dictionary<string, Dictionary<int, int>>();
        public readonly Dictionary<string, BuildingModel> Buildings = new Dictionary<string, BuildingModel>();
        public int RewardTime, RefusalTime, RefusalCount, Rating;
        public string PvpFork;

        public Dictionary<int, int> Grid(string buildingRef)
        {
            buildingRef = buildingRef ?? string.Empty;
            if (!CraftGrids.TryGetValue(buildingRef, out var grid))
                CraftGrids[buildingRef] = grid = new Dictionary<int, int>();
            return grid;
        }

        /// <summary>For the voxel commands: a building block placed or removed.</summary>
        public void AddBuilding(string buildingRef, int buildingId, int x, int y, int z) => Buildings[buildingRef] = new BuildingModel(buildingRef, buildingId, x, y, z);

        public void RemoveBuilding(string buildingRef) => Buildings.Remove(buildingRef);
    }

    /// <summary>The inventory part of the state: inventories by pers id and the running PvP copies.</summary>
    public partial class ServerState
    {
        public readonly Dictionary<string, PlayerInventory> Inventories = new Dictionary<string, PlayerInventory>();
        public readonly List<PVPInstanceModel> PvpInstances = new List<PVPInstanceModel>();
        public JsonObject InventoryData;
        int nextFork_;

        public static int Now => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>The character's inventory; a new character starts with data/inventory.json's start_slots.</summary>
        public PlayerInventory InventoryOf(Character character)
        {
            if (!Inventories.TryGetValue(character.persId, out var inventory))
            {
                var player = new AmfObject();
                player.Properties["slots"] = BackendStandIn.Deploy.ToAmf(InventoryData["start_slots"], this, Languages[0]);
                inventory = new PlayerInventory { Slots = new PlayerSlotsData(player) };
                SlotLogic.InitSlots(inventory.Slots.slots, true, false);
                Inventories[character.persId] = inventory;
            }
            return inventory;
        }

        /// <summary>
        /// The inventory part of the sync reply's player: slots (panel and backpack), storage, loot,
        /// buildings and app_rating, in the rows the game reads.
        /// </summary>
        public void WriteInventory(Character character, AmfObject player)
        {
            PlayerInventory inventory = InventoryOf(character);
            player.Properties["slots"] = Inventory.SlotRows(inventory, SlotLogic.Panel, SlotLogic.Backpack);
            player.Properties["storage"] = Inventory.SlotRows(inventory, SlotLogic.Storage);
            player.Properties["loot"] = Inventory.Rows(inventory.Loot.lootItems.Values.Select(l => Inventory.Row(
                ("loot_id", l.lootId), ("artikul_id", (int)l.artikulId), ("cnt", l.count), ("x", (double)l.position.x), ("y", (double)l.position.y), ("z", (double)l.position.z))));
            player.Properties["buildings"] = Inventory.Rows(inventory.Buildings.Values.Select(b => Inventory.Row(
                ("ref_id", b.BuildingRef), ("building_id", b.BuildingId), ("x", b.X), ("y", b.Y), ("z", b.Z))));
            player.Properties["app_rating"] = Inventory.Rows(new[] { Inventory.Row(("reward_time", inventory.RewardTime),
                ("refusal_time", inventory.RefusalTime), ("refusal_cnt", inventory.RefusalCount), ("rating", inventory.Rating)) });
        }

        /// <summary>For the PvP check: the copy the character joined while it still runs, else null.</summary>
        public AmfObject PvpInfoOf(Character character)
        {
            var fork = RunningForkOf(character);
            return fork != null ? Inventory.PvpRow(this, fork) : null;
        }

        /// <summary>The copy the character joined while it still runs, else null.</summary>
        public PVPInstanceModel RunningForkOf(Character character)
        {
            var fork = PvpInstances.FirstOrDefault(p => p.forkId == InventoryOf(character).PvpFork);
            return fork != null && !Ended(fork) ? fork : null;
        }

        /// <summary>Whether the copy's round is over (a copy without end time never is).</summary>
        public static bool Ended(PVPInstanceModel fork) => fork.endTime != 0 && fork.endTime <= Now;

        internal PVPInstanceModel StartPvp(CommonIslandsEntries island)
        {
            var fork = new PVPInstanceModel { islandId = island.id, forkId = island.id + "-" + ++nextFork_,
                endTime = island.ttl > 0 ? Now + island.ttl : 0, forbidTimeLeft = (int)InventoryData["pvp_forbid_time"] };
            PvpInstances.Add(fork);
            return fork;
        }
    }

    /// <summary>
    /// The commands that change the inventory, each for the session's character; a request the
    /// player's state does not allow is answered with REJECTED and changes nothing.
    /// swap_slot {slot_from, slot_to}; move_slot {slot_from, slot_to, artikul_id, cnt};
    /// craft_item_add {slot, artikul_id, cnt, building_ref}; craft_item_delete {artikul_id, cnt,
    /// building_ref, slot}; craft_item_drop {artikul_id, cnt, building_ref, loot_id, x, y, z};
    /// craft_get_instant_result {recipe_id, building_ref,
    /// artikul_id, cnt, craft_cnt, slot}; drop_loot {slot, artikul_id, cnt, x, y, z, loot_id};
    /// create_loot {artikul_id, cnt, x, y, z, loot_id}; move_loot {artikul_id, x, y, z, loot_id};
    /// take_loot {artikul_id, loot_id, slot, cnt}; app_rating_internal {rating, comment},
    /// app_rating_external, app_rating_refusal (changed_slots: the reward); pvp_instances
    /// {island_id (-1 all), create} (instances); pvp_enter {fork_id} (pvp_info).
    /// </summary>
    public static class Inventory
    {
        public const int REJECTED = 409;

        [Startup]
        static void ReadData(Backend backend)
        {
            ServerState state = backend.State;
            state.InventoryData = JsonNode.Parse(File.ReadAllText(Path.Combine(state.DataFolder, "inventory.json"))).AsObject();
            // The slot rules read the sizes and stack sizes of the content; in a process that has
            // loaded the content already (a test) that content is used, and its texts are kept.
            if (ContentMap.Artikuls == null)
            {
                var texts = Localisations.vocabulary;
                new ContentMap().SetValues(((AmfArray)AmfReader.Deserialize(Deploy.Encode(state, state.Languages[0]))).AssociativeElements);
                Localisations.vocabulary = texts;
            }
        }

        static PlayerInventory Of(Command c) => c.State.InventoryOf(c.State.CharacterOf(c));

        static void Check(bool allowed, string what)
        {
            if (!allowed)
                throw new CommandException(REJECTED, what);
        }

        static Vector3 Position(Command c) => new Vector3(c.Get<float>("x"), c.Get<float>("y"), c.Get<float>("z"));

        static ushort Artikul(Command c) => (ushort)c.Get<int>("artikul_id");

        [Command("swap_slot")]
        static void SwapSlots(Command c)
        {
            Check(Of(c).Slots.TrySwapSlots(c.Get<string>("slot_from"), c.Get<string>("slot_to")), "Cannot swap these slots");
        }

        [Command("move_slot")]
        static void MoveSlot(Command c)
        {
            PlayerSlotsData slots = Of(c).Slots;
            SlotModel from = SlotLogic.GetSlotByCode(slots.slots, c.Get<string>("slot_from"));
            Check(from != null && from.artikul == Artikul(c) && slots.TryMoveSlots(from.name, c.Get<string>("slot_to"), c.Get<int>("cnt")), "Cannot move these items");
        }

        [Command("craft_item_add")]
        static void CraftItemAdd(Command c)
        {
            PlayerInventory inventory = Of(c);
            int count = c.Get<int>("cnt");
            Check(inventory.Slots.TryRemoveFromSlot(c.Get<string>("slot"), Artikul(c), count), "No such items in the slot");
            var grid = inventory.Grid(c.Get<string>("building_ref"));
            grid[Artikul(c)] = grid.GetValueOrDefault(Artikul(c)) + count;
        }

        [Command("craft_item_delete")]
        static void CraftItemDelete(Command c)
        {
            PlayerInventory inventory = Of(c);
            TakeFromGrid(c, inventory, () => inventory.Slots.TryAddToSlot(c.Get<string>("slot"), Artikul(c), c.Get<int>("cnt")));
        }

        [Command("craft_item_drop")]
        static void CraftItemDrop(Command c)
        {
            PlayerInventory inventory = Of(c);
            TakeFromGrid(c, inventory, () =>
            {
                inventory.Loot.AddLoot(c.Get<int>("loot_id"), Artikul(c), c.Get<int>("cnt"), Position(c));
                return true;
            });
        }

        static void TakeFromGrid(Command c, PlayerInventory inventory, Func<bool> put)
        {
            var grid = inventory.Grid(c.Get<string>("building_ref"));
            int count = c.Get<int>("cnt");
            Check(count > 0 && grid.GetValueOrDefault(Artikul(c)) >= count, "No such items in the craft grid");
            Check(put(), "No room in the slot");
            grid[Artikul(c)] -= count;
        }

        /// <summary>
        /// The recipe must be made where the grid is (a recipe without buildings anywhere) and the
        /// grid must hold its items craft_cnt times; they are used up and the result goes to slot.
        /// </summary>
        [Command("craft_get_instant_result")]
        static void CraftGetInstantResult(Command c)
        {
            PlayerInventory inventory = Of(c);
            string buildingRef = c.Get<string>("building_ref");
            int crafts = c.Get<int>("craft_cnt");
            Check(ContentMap.Recipes.TryGetValue(c.Get<int>("recipe_id"), out RecipesEntries recipe) && crafts > 0
                && recipe.artikul_id == Artikul(c) && recipe.cnt * crafts == c.Get<int>("cnt"), "No such recipe");
            var buildings = ContentMap.RecipeBuildings.Values.Where(b => b.recipe_id == recipe.id).Select(b => b.building_id).ToList();
            Check(buildings.Count == 0 || !string.IsNullOrEmpty(buildingRef) && inventory.Buildings.TryGetValue(buildingRef, out BuildingModel building)
                && buildings.Contains(building.BuildingId), "The recipe is not made here");
            var grid = inventory.Grid(buildingRef);
            var needs = ContentMap.RecipeItems.Values.Where(i => i.recipe_id == recipe.id).GroupBy(i => i.artikul_id)
                .ToDictionary(g => g.Key, g => g.Sum(i => Math.Max(1, i.artikul_cnt)) * crafts);
            Check(needs.All(n => grid.GetValueOrDefault(n.Key) >= n.Value), "The craft grid lacks the recipe's items");
            Check(inventory.Slots.TryAddToSlot(c.Get<string>("slot"), Artikul(c), c.Get<int>("cnt")), "No room in the slot");
            foreach (var need in needs)
                grid[need.Key] -= need.Value;
        }

        [Command("drop_loot")]
        static void DropLoot(Command c)
        {
            PlayerInventory inventory = Of(c);
            Check(inventory.Slots.TryRemoveFromSlot(c.Get<string>("slot"), Artikul(c), c.Get<int>("cnt")), "No such items in the slot");
            inventory.Loot.AddLoot(c.Get<int>("loot_id"), Artikul(c), c.Get<int>("cnt"), Position(c));
        }

        [Command("create_loot")]
        static void CreateLoot(Command c)
        {
            Check(c.Get<int>("cnt") > 0, "No count");
            Of(c).Loot.AddLoot(c.Get<int>("loot_id"), Artikul(c), c.Get<int>("cnt"), Position(c));
        }

        [Command("move_loot")]
        static void MoveLoot(Command c)
        {
            Of(c).Loot.MoveLoot(c.Get<int>("loot_id"), Artikul(c), Position(c));
        }

        [Command("take_loot")]
        static void TakeLoot(Command c)
        {
            PlayerInventory inventory = Of(c);
            int id = c.Get<int>("loot_id"), count = c.Get<int>("cnt");
            Check(inventory.Loot.lootItems.TryGetValue(id, out PlayerLootItem loot) && inventory.Loot.RemoveLoot(id, Artikul(c), count), "No such loot");
            if (!inventory.Slots.TryAddToSlot(c.Get<string>("slot"), Artikul(c), count))
            {
                inventory.Loot.AddLoot(id, loot.artikulId, loot.count, loot.position);
                Check(false, "No room in the slot");
            }
        }

        [Command("app_rating_internal")]
        static void RatingInternal(Command c)
        {
            PlayerInventory inventory = Of(c);
            inventory.Rating = c.Get<int>("rating");
            Reward(c, inventory);
        }

        [Command("app_rating_external")]
        static void RatingExternal(Command c)
        {
            PlayerInventory inventory = Of(c);
            inventory.Rating = 5;
            Reward(c, inventory);
        }

        [Command("app_rating_refusal")]
        static void RatingRefusal(Command c)
        {
            PlayerInventory inventory = Of(c);
            inventory.RefusalCount++;
            inventory.RefusalTime = ServerState.Now;
        }

        /// <summary>The first rating brings rate_reward into the first slot that takes it; changed_slots lists it.</summary>
        static void Reward(Command c, PlayerInventory inventory)
        {
            var changed = new List<SlotModel>();
            JsonNode reward = c.State.InventoryData["rate_reward"];
            if (inventory.RewardTime == 0)
            {
                inventory.RewardTime = ServerState.Now;
                SlotModel slot = inventory.Slots.slots[SlotLogic.Panel].Concat(inventory.Slots.slots[SlotLogic.Backpack])
                    .FirstOrDefault(s => SlotLogic.TryAddToSlot(s, (ushort)(int)reward["artikul_id"], (int)reward["cnt"]));
                if (slot != null)
                    changed.Add(slot);
            }
            c["changed_slots"] = Rows(changed.Select(SlotRow));
        }

        [Command("pvp_instances")]
        static void PvpInstances(Command c)
        {
            c.State.CharacterOf(c);
            int islandId = c.Get<int>("island_id");
            c.State.PvpInstances.RemoveAll(ServerState.Ended);
            foreach (CommonIslandsEntries island in ContentMap.CommonIslands.Values.Where(i => islandId == -1 || i.id == islandId))
            {
                if (c.Get<int>("create") != 0 || !c.State.PvpInstances.Any(p => p.islandId == island.id))
                    c.State.StartPvp(island);
            }
            c["instances"] = Rows(c.State.PvpInstances.Where(p => islandId == -1 || p.islandId == islandId).Select(p => PvpRow(c.State, p)));
        }

        [Command("pvp_enter")]
        static void PvpEnter(Command c)
        {
            PlayerInventory inventory = Of(c);
            var fork = c.State.PvpInstances.FirstOrDefault(p => p.forkId == c.Get<string>("fork_id"));
            Check(fork != null && (fork.endTime == 0 || fork.endTime - ServerState.Now > fork.forbidTimeLeft), "This island copy cannot be joined");
            inventory.PvpFork = fork.forkId;
            c[AuthServerKeys.PVP_INFO] = PvpRow(c.State, fork);
        }

        internal static AmfObject PvpRow(ServerState state, PVPInstanceModel fork) => Row(("island_id", fork.islandId), ("fork_id", fork.forkId),
            ("players", state.Inventories.Values.Count(i => i.PvpFork == fork.forkId)), ("end_time", fork.endTime), ("forbid_time_left", fork.forbidTimeLeft));

        internal static AmfArray SlotRows(PlayerInventory inventory, params char[] groups) =>
            Rows(groups.Where(inventory.Slots.slots.ContainsKey).SelectMany(g => inventory.Slots.slots[g]).Select(SlotRow));

        static AmfObject SlotRow(SlotModel slot) => Row(("slot", slot.name), ("artikul_id", (int)slot.artikul), ("cnt", slot.count));

        internal static AmfArray Rows(IEnumerable<AmfObject> rows)
        {
            var array = new AmfArray();
            foreach (AmfObject row in rows)
                array.DenseElements.Add(row);
            return array;
        }

        internal static AmfObject Row(params (string key, object value)[] fields)
        {
            var amf = new AmfObject();
            foreach (var field in fields)
                amf.Properties[field.key] = field.value;
            return amf;
        }
    }
}
