/*
 * Base singleton for game states; the switcher sets its type before registering it.
 */
namespace TelnoFen.MagicCraft.GameStates
{
    public class GameState : Singleton
    {
        public GameStateType type;
    }
}
