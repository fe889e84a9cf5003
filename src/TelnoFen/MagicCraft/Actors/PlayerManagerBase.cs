/*
 * Keeps the remote players of a state in a dictionary by user id and drives them from two sources:
 * the UNet client's events create, remove, move and re-equip them, and the per-frame Update event
 * glides each one toward its last reported pose. Init must run first, since it fetches the
 * UnityEvent and the server that Dispose later unsubscribes from. Without a UNetClientServer no
 * handlers are hooked, so the dictionary stays empty unless SetActors is called directly.
 */
using System.Collections.Generic;
using TelnoFen.Data;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Network.Client;
using UnityEngine;
using GameServer = TelnoFen.MagicCraft.Network.Server.Server;

namespace TelnoFen.MagicCraft.Actors
{
    /// <summary>
    /// The players of a state; PlayerManager adds the local player where there is one. On a common
    /// island the other players come from the UNet server: the list makes and removes them, the
    /// status moves them, the look changes the item in their hands.
    /// </summary>
    public class PlayerManagerBase : Singleton
    {
        /// <summary>
        /// Keyed by user id; each entry owns a scene object that only Dispose or SetActors
        /// destroys.
        /// </summary>
        public readonly Dictionary<int, RemotePlayerActor> RemotePlayerActors = new Dictionary<int, RemotePlayerActor>();

        protected UnityEvent unityEvent_;
        protected UNetClientServer unet_;

        public override void Init()
        {
            SingletonManager.Get(out unityEvent_);
            unityEvent_.Subscribe(UnityEventType.Update, Update);
            GameServer server;
            // A server of another kind leaves unet_ null, which turns every network handler off.
            if (SingletonManager.TryGet(out server))
                unet_ = server as UNetClientServer;
            if (unet_ != null)
            {
                unet_.ActorCountChanged += SetActors;
                unet_.ActorStatusChanged += MoveActor;
                unet_.ActorLookChanged += SetActorLook;
                unet_.AttackSucceed += HandleAttackSucceed;
            }
        }

        public override void Dispose()
        {
            unityEvent_.Unsubscribe(UnityEventType.Update, Update);
            if (unet_ != null)
            {
                unet_.ActorCountChanged -= SetActors;
                unet_.ActorStatusChanged -= MoveActor;
                unet_.ActorLookChanged -= SetActorLook;
                unet_.AttackSucceed -= HandleAttackSucceed;
            }
            foreach (RemotePlayerActor actor in RemotePlayerActors.Values)
                actor.Dispose();
            RemotePlayerActors.Clear();
        }

        /// <summary>
        /// The players now present: new ones appear at their spawn points, missing ones go.
        /// </summary>
        public void SetActors(ActorData[] actors)
        {
            var present = new HashSet<int>();
            foreach (ActorData data in actors)
            {
                present.Add(data.userId);
                RemotePlayerActor actor;
                // A known player only has its hand refreshed here, so a user id repeated within
                // one list still yields a single actor.
                if (RemotePlayerActors.TryGetValue(data.userId, out actor))
                {
                    actor.SetHand(data.handArtikul);
                    continue;
                }
                RemotePlayerActors[data.userId] = new RemotePlayerActor(data);
                Log.Info("Player {0} ({1}) joined", data.nickname, data.userId);
            }
            // Keys are copied to a list because removing from a dictionary while enumerating its
            // keys throws. Example: present {1, 2}, received [2, 3]: 2 keeps its actor, 3 is
            // created, 1 is disposed and removed; an empty array removes everyone.
            foreach (int userId in new List<int>(RemotePlayerActors.Keys))
            {
                if (!present.Contains(userId))
                {
                    RemotePlayerActors[userId].Dispose();
                    RemotePlayerActors.Remove(userId);
                    Log.Info("Player {0} left", userId);
                }
            }
        }

        public void MoveActor(int userId, Vector3 position, Vector3 rotation, bool isDigging)
        {
            RemotePlayerActor actor;
            // Status or look for a user id not yet in the list is dropped, not kept for later.
            if (RemotePlayerActors.TryGetValue(userId, out actor))
                actor.SetStatus(position, rotation, isDigging);
        }

        public void SetActorLook(int userId, ushort hand)
        {
            RemotePlayerActor actor;
            if (RemotePlayerActors.TryGetValue(userId, out actor))
                actor.SetHand(hand);
        }

        /// <summary>
        /// Somebody was hit: the HUD names whom and how hard.
        /// </summary>
        protected virtual void HandleAttackSucceed(int userId, float damage)
        {
            RemotePlayerActor actor;
            // An id not among the remote players is taken as the local player and named from the
            // session's character; a damage of 12.5 shows as that name followed by ": -12.5".
            string name = RemotePlayerActors.TryGetValue(userId, out actor) ? actor.Nickname : SingletonManager.Get<SessionManager>().character.name;
            NGUIManager nguiManager;
            if (SingletonManager.TryGet(out nguiManager))
                nguiManager.SetPopUpMessage(string.Format("{0}: -{1}", name, damage), Color.red);
        }

        protected virtual void Update()
        {
            // Each actor gets the frame's Time.deltaTime, so its smoothing follows the frame rate.
            foreach (RemotePlayerActor actor in RemotePlayerActors.Values)
                actor.Update(Time.deltaTime);
        }
    }
}
