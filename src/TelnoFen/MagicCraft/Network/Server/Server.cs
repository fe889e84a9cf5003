/*
 * Each command method builds its request through Request. Request starts from the HttpService's
 * session request and adds name/value pairs. Key then adds a block's x/y/z, or Position adds
 * coordinates as doubles under a prefix. The request then goes to the virtual Send, which posts
 * it, hooks ReportError to failures and adds the caller's handler to completion. In this class
 * only the PvP check passes such a handler. Init must run before any command, because it fetches
 * httpService_. Subclasses can override Send to change delivery and keep the request building.
 */
using System;
using System.Collections.Generic;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Infrastructure;
using TelnoFen.VoxelEngine;
using UnityEngine;

namespace TelnoFen.MagicCraft.Network.Server
{
    /// <summary>
    /// The game server as the client sees it. This plain one talks to the realm over HTTP
    /// (HttpService): the PvP check, and every player action as a realm command of its own name.
    /// A failed command is reported on UnhandledError with the realm's status and error text.
    /// The UNet and Lua variants register under this type; subclasses raise the events through
    /// ReportError, LootSpawn and SyncPlayerData.
    /// </summary>
    public class Server : Singleton
    {
        /// <summary>
        /// Raised by ReportError for each failed command, with the failing task as sender.
        /// </summary>
        public event EventHandler<ErrorEventArguments> UnhandledError;
        /// <summary>
        /// Raised only through LootSpawn; nothing in this class calls it.
        /// </summary>
        public event EventHandler<SpawnLootEventArgs> SpawnLoot;
        /// <summary>
        /// Raised only through SyncPlayerData; nothing in this class calls it.
        /// </summary>
        public event EventHandler<PlayerDataSyncEventArgs> PlayerDataSync;
        public event EventHandler<AmfObjectEventArgs> PVPCheckReceived;

        /// <summary>
        /// Fetched in Init. Every request is built and posted through it.
        /// </summary>
        protected HttpService httpService_;

        public override void Init()
        {
            SingletonManager.Get(out httpService_);
        }

        public virtual void SendPVPCheck()
        {
            // HandlePVPCheck receives the answered task and passes its AMF response on through
            // PVPCheckReceived.
            Send(Request("pvp_check"), HandlePVPCheck);
        }

        public virtual void SendCraftItemAdd(string slot, ushort artikulId, int count, string buildingRef)
        {
            Send(Request("craft_item_add", "slot", slot, "artikul_id", artikulId, "cnt", count, "building_ref", buildingRef));
        }

        public virtual void SendCraftItemDelete(ushort artikulId, int count, string slot, string buildingRef)
        {
            Send(Request("craft_item_delete", "artikul_id", artikulId, "cnt", count, "slot", slot, "building_ref", buildingRef));
        }

        /// <summary>
        /// The craft grid's item dropped as loot lootId at position.
        /// </summary>
        public virtual void SendCraftItemDelete(ushort artikulId, int count, Vector3 position, int lootId, string buildingRef)
        {
            // An empty prefix stores the loot coordinates as plain x, y and z, which is possible
            // because this request carries no block key.
            Send(Position(Request("craft_item_drop", "artikul_id", artikulId, "cnt", count, "loot_id", lootId, "building_ref", buildingRef), "", position));
        }

        public virtual void SendCraftGetInstantResult(int recipeId, string buildingRef, ushort artikulId, int count, int craftCount, string slot)
        {
            Send(Request("craft_get_instant_result", "recipe_id", recipeId, "building_ref", buildingRef, "artikul_id", artikulId, "cnt", count, "craft_cnt", craftCount, "slot", slot));
        }

        public virtual void SendPlayerLookChanged(ushort artikulId)
        {
            Send(Request("player_look", "artikul_id", artikulId));
        }

        public virtual void SendDestroyVoxelAndDropLoot(VoxelKey globalKey, ushort artikulId, Vector3 position, int lootId)
        {
            // Key already uses x, y and z for the block. The "loot_" prefix keeps the loot
            // position from overwriting them, so the request holds both x/y/z and
            // loot_x/loot_y/loot_z.
            Send(Position(Key(Request("destroy_voxel_and_drop_loot", "artikul_id", artikulId, "loot_id", lootId), globalKey), "loot_", position));
        }

        public virtual void SendCreateLoot(ushort artikulId, int count, Vector3 position, int lootId)
        {
            Send(Position(Request("create_loot", "artikul_id", artikulId, "cnt", count, "loot_id", lootId), "", position));
        }

        public virtual void SendDropLoot(string slot, ushort artikulId, int count, Vector3 position, int lootId)
        {
            Send(Position(Request("drop_loot", "slot", slot, "artikul_id", artikulId, "cnt", count, "loot_id", lootId), "", position));
        }

        public virtual void SendMoveLoot(ushort artikulId, Vector3 position, int lootId)
        {
            Send(Position(Request("move_loot", "artikul_id", artikulId, "loot_id", lootId), "", position));
        }

        public virtual void SendTakeLootAndPutToSlot(ushort artikulId, int lootId, string slot, int count)
        {
            Send(Request("take_loot", "artikul_id", artikulId, "loot_id", lootId, "slot", slot, "cnt", count));
        }

        public virtual void SendCreateVoxel(VoxelKey globalKey, ushort artikulId, string slot, byte rotation)
        {
            // The byte is cast to int so it is stored as a number, as Request does for ushort
            // values.
            Send(Key(Request("create_voxel", "artikul_id", artikulId, "slot", slot, "rotation", (int)rotation), globalKey));
        }

        public virtual void SendMoveSlot(string slotFrom, string slotTo, ushort artikulId, int count)
        {
            Send(Request("move_slot", "slot_from", slotFrom, "slot_to", slotTo, "artikul_id", artikulId, "cnt", count));
        }

        /// <summary>
        /// A block removed without loot of its own; lootId names loot that replaces it (0: none).
        /// </summary>
        public virtual void SendDestroyVoxel(VoxelKey globalKey, int lootId)
        {
            Send(Key(Request("destroy_voxel", "loot_id", lootId), globalKey));
        }

        public virtual void SendSwapSlot(string slotFrom, string slotTo)
        {
            Send(Request("swap_slot", "slot_from", slotFrom, "slot_to", slotTo));
        }

        /// <summary>
        /// Posts the request to the realm; a failure goes to UnhandledError, then completed (if
        /// any) gets the answered task.
        /// </summary>
        protected virtual void Send(StringDic request, EventHandler<EventArgs> completed = null)
        {
            // The Error handler is attached to every task. Commands without completed get no
            // result back and report only through UnhandledError.
            HttpCommandTask task = httpService_.Send(request);
            task.Error += ReportError;
            if (completed != null)
                task.Completed += completed;
        }

        /// <summary>
        /// The command's request: the session's fields and the given name/value pairs.
        /// </summary>
        protected StringDic Request(string command, params object[] fields)
        {
            StringDic request = httpService_.BuildRequest(command);
            // Fields are read in pairs, name then value. For example, ("slot", "p0", "cnt", 3)
            // sets slot and cnt. i + 1 < Length stops before an unpaired last name, which is
            // dropped. A repeated name keeps its later value.
            for (int i = 0; i + 1 < fields.Length; i += 2)
            {
                // A boxed ushort must be unboxed as ushort before widening, so artikul ids are
                // stored as int. Other values are stored as given. A name that is not a string
                // throws InvalidCastException.
                request[(string)fields[i]] = fields[i + 1] is ushort ? (int)(ushort)fields[i + 1] : fields[i + 1];
            }
            return request;
        }

        private static StringDic Key(StringDic request, VoxelKey key)
        {
            request["x"] = key.x;
            request["y"] = key.y;
            request["z"] = key.z;
            return request;
        }

        private static StringDic Position(StringDic request, string prefix, Vector3 position)
        {
            // Each float is widened to double, so 1.5f is stored as 1.5.
            request[prefix + "x"] = (double)position.x;
            request[prefix + "y"] = (double)position.y;
            request[prefix + "z"] = (double)position.z;
            return request;
        }

        private void HandlePVPCheck(object sender, EventArgs e)
        {
            // Send hooked this handler to task.Completed, so sender is the answered
            // HttpCommandTask.
            HttpCommandTask task = (HttpCommandTask)sender;
            if (PVPCheckReceived != null)
                PVPCheckReceived(this, new AmfObjectEventArgs(task.responseAmf));
        }

        protected void ReportError(object sender, ErrorEventArguments args)
        {
            // The warning is logged even when nobody listens to UnhandledError.
            Log.Warning("Server error {0}: {1}", args.ErrorCode, args.Message);
            if (UnhandledError != null)
                UnhandledError(sender, args);
        }

        /// <summary>
        /// Forwards the caller's sender unchanged.
        /// </summary>
        protected void LootSpawn(object sender, SpawnLootEventArgs args)
        {
            if (SpawnLoot != null)
                SpawnLoot(sender, args);
        }

        /// <summary>
        /// Unlike LootSpawn, this passes the server itself as sender.
        /// </summary>
        protected void SyncPlayerData(PlayerDataSyncEventArgs args)
        {
            if (PlayerDataSync != null)
                PlayerDataSync(this, args);
        }
    }
}
