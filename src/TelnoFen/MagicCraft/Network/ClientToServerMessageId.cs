/*
 * Lists the message ids the client sends, 10001 to 10015. Each id must be unique, must sit above
 * UNET's reserved built-in message types, and must match the id the server registers, as
 * TEST_MESSAGE does in ServerHighLevelNetworkConductor.
 */
namespace TelnoFen.MagicCraft.Network
{
    public class ClientToServerMessageId
    {
        public const short TEST_MESSAGE = 10001;
        public const short REQUEST_INITIAL_DATA = 10002;
        public const short PLAYER_ACTION_UPDATE = 10003;
        public const short VOXEL_CREATE = 10004;
        public const short SWAP_SLOTS = 10005;
        public const short MOVE_SLOT = 10006;
        public const short CREATE_LOOT = 10007;
        public const short MOVE_LOOT = 10008;
        public const short TAKE_LOOT = 10009;
        public const short VOXEL_DESTROY = 10010;

        public const short PLAYER_QUIT = 10011;
        public const short DROP_LOOT = 10012;
        public const short PLAYER_LOOK_UPDATE = 10013;
        public const short UPDATE_PLAYER_TARGET = 10014;
        public const short PLAYER_ATTACK = 10015;
    }
}
