/*
 * Unity startup component that picks the first game state, Enter or, in the editor, one stored in
 * PlayerPrefs, and asks GameStateSwitcher to load it.
 */
using TelnoFen.MagicCraft.GameStates;
using UnityEngine;

namespace MagicCraft.GameStates
{
    public class Executer : MonoBehaviour
    {
        void Start()
        {
            GameStateType gameState = GameStateType.Enter;
            if (CompileConstants.EDITOR)
            {
                // Falls back to Enter when the key is absent; the stored int is cast straight to
                // the enum.
                int editorGameState = PlayerPrefs.GetInt("EditorSelectedGameStateTypeBeforeAuth", (int)gameState);
                gameState = (GameStateType)editorGameState;
            }
            GameStateSwitcher.LoadGameStateAsync(gameState);
        }
    }
}
