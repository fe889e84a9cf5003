/*
 * Lists the message ids the server sends, 20000 to 20007. The client registers a handler for each
 * one in HandleConnected and unregisters it in Dispose.
 */
namespace TelnoFen.MagicCraft.Network
{
    public class ServerToClientMessageId
    {
        public const short SEND_INITIAL_DATA = 20000;
        public const short ACTORS_COUNT_CHANGED = 20001;
        public const short SCENE_STATUS_CHANGED = 20002;
        public const short ERROR = 20003;
        public const short SPAWN_LOOT = 20004;
        public const short DISCONNECTED = 20005;
        public const short ACTOR_LOOK_CHANGED = 20006;
        public const short ATTACK_SUCCEED = 20007;
    }
}
