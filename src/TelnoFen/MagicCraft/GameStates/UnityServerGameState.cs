using TelnoFen;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.UnityServer;
using TelnoFen.VoxelEngine;
using UnityEngine;

namespace TelnoFen.MagicCraft.GameStates
{
	/// <summary>
	/// The dedicated game server: once the content is in, it listens for clients on the
	/// -url/-port address, until the state ends.
	/// </summary>
	public class UnityServerGameState : UnityServerBaseGameState
	{
        public UnityServerGameState()
		{
		}

		public override void OnDataLoaded()
		{
			SingletonManager.Get<Network.Server.ServerHighLevelNetworkConductor>().CreateServer();
		}

		public override void Dispose()
		{
			SingletonManager.Get<Network.Server.ServerHighLevelNetworkConductor>().StopServer();
		}
	}
}
