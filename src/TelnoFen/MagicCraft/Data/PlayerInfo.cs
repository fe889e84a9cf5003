/*
 * A network message carrying a player's identity and look: color, user id, character id, session
 * id, display name and skin id. Serialize and Deserialize must keep the same field order. The ids
 * travel as packed unsigned ints, so a negative id is written as its unsigned bit pattern and cast
 * back to int on read.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace TelnoFen.MagicCraft.Data
{
	public class PlayerInfo : MessageBase
	{
		public Color color;
		public int userId;
		public string persId;
		public string sid;
		public string name;
		public int skinId;

		public PlayerInfo()
		{
		}

		internal static PlayerInfo CreatePlayer(int userId, string persId, string sid, string name, int skinId)
		{
			PlayerInfo player = new PlayerInfo();
			player.userId = userId;
			player.persId = persId;
			player.sid = sid;
			player.name = name;
			player.skinId = skinId;
			// Every player made here starts red, whatever the other arguments are.
			player.color = Color.red;
			return player;
		}
		
		public override void Serialize(NetworkWriter writer) 
		{
			writer.Write(color);
			writer.WritePackedUInt32((uint)userId);
			writer.Write(persId);
			writer.Write(sid);
			writer.Write(name);
			writer.WritePackedUInt32((uint)skinId);
		}

		public override void Deserialize(NetworkReader reader)
		{
			color = reader.ReadColor();
			userId = (int)reader.ReadPackedUInt32();
			persId = reader.ReadString();
			sid = reader.ReadString();
			name = reader.ReadString();
			skinId = (int)reader.ReadPackedUInt32();
		}
	}
}
