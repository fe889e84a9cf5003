using System;
using System.Collections.Generic;

namespace TelnoFen.MagicCraft.Network.Server
{
    /// <summary>
    /// The realm's gameplay commands for a player's own island (or a visited one), over HTTP. The
    /// realm applies them one by one, so a command is posted only once the one before it has been
    /// answered: a block dug and then placed again at the same key reaches the realm in that order.
    /// </summary>
    public class LuaClientServerLogic : Server
    {
        private readonly Queue<KeyValuePair<StringDic, EventHandler<EventArgs>>> pending_ = new Queue<KeyValuePair<StringDic, EventHandler<EventArgs>>>();
        private bool sending_;

        protected override void Send(StringDic request, EventHandler<EventArgs> completed = null)
        {
            pending_.Enqueue(new KeyValuePair<StringDic, EventHandler<EventArgs>>(request, completed));
            if (!sending_)
                SendNext(this, EventArgs.Empty);
        }

        private void SendNext(object sender, EventArgs e)
        {
            sending_ = pending_.Count > 0;
            if (sending_)
            {
                var next = pending_.Dequeue();
                base.Send(next.Key, next.Value + SendNext);
            }
        }

        public override void Dispose()
        {
            pending_.Clear();
            base.Dispose();
        }
    }
}
