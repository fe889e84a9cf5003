/*
 * A game state whose constructor and Init override are both empty, so it adds no behaviour beyond
 * what GameState itself provides.
 */
using UnityEngine;
using TelnoFen.Utils;
using TelnoFen.MagicCraft.Logic;
using TelnoFen.MagicCraft.Infrastructure;
using TelnoFen.Infrastructure;

namespace TelnoFen.MagicCraft.GameStates
{
    public class WindowsDebugGameState : GameState
    {

        public WindowsDebugGameState()
        {
            
        }

        public override void Init()
        {

        }
    }
}
