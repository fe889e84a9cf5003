/*
 * Holds one chat channel: the id, name and type read from an AMF object, plus a message list that
 * ChatManager fills and reorders with Message.CompareByTime. ToString captures the current call
 * stack on every call and appends it after the channel fields.
 */
using System;
using System.Collections.Generic;
using Interlace.Amf;
using UnityEngine;

namespace TelnoFen.MagicCraft.Network.Chat
{
    public class Channel
    {
		public string id = "Raw Channel";
		public string name = "NoName";
		public int type;
		public List<Message> Messages;

		public Channel()
		{
			Messages = new List<Message>();
		}

		public void ReadAMF(AmfObject amf)
		{
			AmfHelper.TryGet(amf, "id",   out id);
			AmfHelper.TryGet(amf, "name", out name);
			AmfHelper.TryGet(amf, "type", out type);
		}
		public void AddMessage(Message message)
		{
			Messages.Add(message);
		}
		public void SortList()
		{
			Messages.Sort(Message.CompareByTime);
		}
		public override string ToString()
        {
			var callstack = new System.Diagnostics.StackTrace();

			return string.Format("Chat: Channel {0} {1} {2}\n{3}",
				id,
				name,
				type,
				callstack.ToString()
				);
		}
	}
}
