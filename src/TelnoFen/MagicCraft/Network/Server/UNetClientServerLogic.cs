/*
 * Handles the client side of the UNET session on top of UNetClientServer. Once Connected fires, it
 * registers a handler for each ServerToClientMessageId. SendReady asks for initial data, and the
 * reply sets playerId_ and syncs slots, loot and spawn. Scene status batches then report other
 * actors and voxel changes; the first batch taken as final subscribes LocalNetworkUpdate to
 * NetworkUpdate, so the player's own status goes out on each tick, and also starts sync. Dispose
 * removes the handlers and both subscriptions.
 */
using TelnoFen.Data;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Data;
using TelnoFen.MagicCraft.Infrastructure;
using TelnoFen.MagicCraft.Models;
using TelnoFen.MagicCraft.Network.Client;
using System;
using UnityEngine;
using UnityEngine.Networking;
using EventArgs = System.EventArgs;

namespace TelnoFen.MagicCraft.Network.Server
{
    public class UNetClientServerLogic : UNetClientServer
    {
        /// <summary>
        /// Set by the first batch taken as final and cleared by Init, so the sync start and the
        /// NetworkUpdate subscription happen once per Init.
        /// </summary>
        private bool finalMessageRecieved;

        public UNetClientServerLogic()
        {
        }

        public override void Init()
        {
            finalMessageRecieved = false;
            base.Init();

            Connected += HandleConnected;
        }

        private void HandleConnected(object sender, System.EventArgs e)
        {
            Client.RegisterHandler(ServerToClientMessageId.ACTORS_COUNT_CHANGED, HandleActorsCountChanged);
            Client.RegisterHandler(ServerToClientMessageId.SCENE_STATUS_CHANGED, HandleSceneStatusChangedBase);
            Client.RegisterHandler(ServerToClientMessageId.SEND_INITIAL_DATA, HandleInitialDataBase);
            Client.RegisterHandler(ServerToClientMessageId.ERROR, HangleError);
            Client.RegisterHandler(ServerToClientMessageId.SPAWN_LOOT, HandleSpawnLoot);
            Client.RegisterHandler(ServerToClientMessageId.DISCONNECTED, HandleDisconnected);
            Client.RegisterHandler(ServerToClientMessageId.ACTOR_LOOK_CHANGED, HandleActorLookChanged);
            Client.RegisterHandler(ServerToClientMessageId.ATTACK_SUCCEED, HandleAttackSucceed);
        }

        /// <summary>
        /// Replaces the ready step with the initial-data request alone. The reply arrives as
        /// SEND_INITIAL_DATA and is read by HandleInitialDataBase.
        /// </summary>
        internal override void SendReady()
        {
            RequestInitialData();
        }

        /// <summary>
        /// Removes the same eight ids that HandleConnected registers. Removing LocalNetworkUpdate
        /// is a no-op for a C# event if no final batch ever arrived.
        /// </summary>
        public override void Dispose()
        {
            Client.UnregisterHandler(ServerToClientMessageId.ACTORS_COUNT_CHANGED);
            Client.UnregisterHandler(ServerToClientMessageId.SCENE_STATUS_CHANGED);
            Client.UnregisterHandler(ServerToClientMessageId.SEND_INITIAL_DATA);
            Client.UnregisterHandler(ServerToClientMessageId.ERROR);
            Client.UnregisterHandler(ServerToClientMessageId.SPAWN_LOOT);
            Client.UnregisterHandler(ServerToClientMessageId.DISCONNECTED);
            Client.UnregisterHandler(ServerToClientMessageId.ACTOR_LOOK_CHANGED);
            Client.UnregisterHandler(ServerToClientMessageId.ATTACK_SUCCEED);

            network.NetworkUpdate -= LocalNetworkUpdate;
            Connected -= HandleConnected;

            base.Dispose();
        }

        private void RequestInitialData()
        {
            Log.Info("REQUEST_INITIAL_DATA");

            // The request fills only player identity and looks; spawn data, slots, loot and
            // startTime stay at their default values.
            InitialMessage message = new InitialMessage();
            message.player = new PlayerInfo();
            SessionManager sessionManager = SingletonManager.Get<SessionManager>();
            message.player.userId = (int)sessionManager.Data["user_id"];
            message.player.sid = sessionManager.Data["sid"].ToString();
            message.playerLooksMessage = new PlayerLooksMessage() { hand = playerStatus_.handArtikul };
            Client.Send(ClientToServerMessageId.REQUEST_INITIAL_DATA, message);
        }

        private void HandleActorsCountChanged(NetworkMessage netMsg)
        {
            ReportMessageRecieved();

            ActorsCountMessage message = netMsg.reader.ReadMessage<ActorsCountMessage>();
            // Builds one ActorData per entry, so an empty array reports zero actors. Every entry
            // needs a non-null player and playerLooksMessage for the copy to succeed.
            ActorData[] actors = new ActorData[message.initial.Length];

            for (int i = 0; i < message.initial.Length; i++)
            {
                InitialMessage initialMessage = message.initial[i];
                actors[i] = new ActorData()
                {
                    userId = initialMessage.player.userId,
                    persId = initialMessage.player.persId,
                    nickname = initialMessage.player.name,
                    skinId = initialMessage.player.skinId,
                    spawnPosition = initialMessage.spawnPosition,
                    handArtikul = initialMessage.playerLooksMessage.hand
                };
            }

            ReportActorCountChanged(actors);
        }

        private void HandleInitialDataBase(NetworkMessage netMsg)
        {
            InitialMessage message = netMsg.reader.ReadMessage<InitialMessage>();
            // playerId_ is set here so that later status batches skip this id and
            // LocalNetworkUpdate stamps it on outgoing updates.
            playerId_ = message.player.userId;

            SyncPlayerData(new PlayerDataSyncEventArgs(message.slots, message.loot, message.spawnPosition, message.spawnRotation, message.startTime));
        }

        private void HandleSceneStatusChangedBase(NetworkMessage netMsg)
        {
            ReportMessageRecieved();

            LocationStatusMessage message = netMsg.reader.ReadMessage<LocationStatusMessage>();

            foreach (ActorStatusMessage status in message.actorsStatus)
            {
                int userId = status.userId;

                // The local player's own status is not reported back here; LocalNetworkUpdate
                // sends its state from playerStatus_.
                if (userId == playerId_)
                    continue;

                // The Quaternion is reported as Euler angles in degrees, each in 0 to 360, which
                // reverses the conversion in LocalNetworkUpdate.
                ReportActorStatusChanged(userId, status.position, status.rotation.eulerAngles, status.isDigging);
            }

            // With no voxel array, only actor statuses are handled and the final flag is used
            // exactly as sent.
            if (message.changedVoxels != null)
            {
                foreach (VoxelStateChangeMessage stateChange in message.changedVoxels)
                {
                    ReportVoxelStateChanged(stateChange.chunkIndex3D, stateChange.voxelIndex3D, stateChange.value, stateChange.rotation);
                }

                // Before the first final batch, a voxel batch without the flag still counts as
                // final unless it holds exactly 100 entries. A batch of 100 voxels keeps waiting,
                // while a batch of 37 or 0 starts syncing and logs a warning.
                if (!finalMessageRecieved && !message.final && message.changedVoxels.Length != 100)
                {
                    Log.Warning("Server didn't mark message as final!");
                    message.final = true;
                }
            }

            // Runs once per Init, because a second subscription would call LocalNetworkUpdate
            // twice per tick and so send the status twice.
            if (message.final && !finalMessageRecieved)
            {
                finalMessageRecieved = true;
                network.NetworkUpdate += LocalNetworkUpdate;
                StartSync();
                ReportSyncStarted();
            }
        }

        private void HandleActorLookChanged(NetworkMessage netMsg)
        {
            ReportMessageRecieved();

            PlayerLooksMessage message = netMsg.reader.ReadMessage<PlayerLooksMessage>();

            ReportActorLookChanged(message.userId, message.hand);
        }

        private void HandleAttackSucceed(NetworkMessage netMsg)
        {
            ReportMessageRecieved();

            AttackSucceedMessage message = netMsg.reader.ReadMessage<AttackSucceedMessage>();

            ReportAttackSucceed(message.userId, message.damage);
        }

        private void HandleSpawnLoot(NetworkMessage netMsg)
        {
            ReportMessageRecieved();

            LootMessage message = netMsg.reader.ReadMessage<LootMessage>();

            LootSpawn(this, new SpawnLootEventArgs()
            {
                artikulId = message.artikul,
                position = message.position
            });
        }

        private void HandleDisconnected(NetworkMessage netmsg)
        {
            UnetDisconnected();
        }

        private void HangleError(NetworkMessage netMsg)
        {
            ErrorMessage errorMessage = netMsg.reader.ReadMessage<ErrorMessage>();

            // Server errors are raised with a null sender and code -1.
            ReportError(null, new ErrorEventArguments(errorMessage.errorText, -1));
        }

        private void LocalNetworkUpdate(object sender, EventArgs args)
        {
            ActorStatusMessage message = new ActorStatusMessage();
            message.userId = playerId_;
            message.position = playerStatus_.position;
            // Heights below zero are clamped before sending; for example, (4, -3.2, 7) goes out as
            // (4, 0, 7).
            if (message.position.y < 0f)
                message.position.y = 0f;
            // The Euler angles are converted to a Quaternion for the wire.
            message.rotation = Quaternion.Euler(playerStatus_.rotation);
            message.isDigging = playerStatus_.isDigging;

            Client.Send(ClientToServerMessageId.PLAYER_ACTION_UPDATE, message);
        }
    }
}
