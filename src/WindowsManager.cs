using System;
using System.Collections.Generic;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.GameStates;
using TelnoFen.Utils;

/// <summary>
/// Shows and hides the state's windows. Opening a window of an exclusive group closes the other
/// open windows of that group. While any window is open the pointer is asked free for the UI;
/// AllWindowsClosed is raised when the last open window closes.
/// </summary>
public class WindowsManager : Singleton
{
    private readonly List<GameWindow> openWindows_ = new List<GameWindow>();
    private CursorManager cursorManager_;
    private InGameMenu inGameMenu_;

    public event Action AllWindowsClosed;

    public override void Init()
    {
        SingletonManager.Get(out cursorManager_);
    }

    public void ToggleWindow(GameWindow window)
    {
        if (window.Visible)
        {
            openWindows_.Remove(window);
            window.SetVisible(false);
        }
        else
        {
            if (window.exclusiveGroup != 0)
            {
                foreach (GameWindow other in openWindows_.ToArray())
                {
                    if (other.exclusiveGroup == window.exclusiveGroup)
                    {
                        openWindows_.Remove(other);
                        other.SetVisible(false);
                    }
                }
            }
            openWindows_.Add(window);
            window.SetVisible(true);
        }

        if (openWindows_.Count > 0)
        {
            cursorManager_.SetVisiblePlease(this, true);
            return;
        }
        cursorManager_.Release(this);
        if (AllWindowsClosed != null)
        {
            AllWindowsClosed();
        }
    }

    /// <summary>
    /// The in-game menu exists only in the states that use it and is built on its first toggle.
    /// </summary>
    public void ToggleInGameMenu()
    {
        GameState gameState;
        if (!SingletonManager.TryGet(out gameState) || !EnumUtils.Contains(GameStateType.UseInGameMenu, gameState.type))
        {
            return;
        }
        if (inGameMenu_ == null)
        {
            inGameMenu_ = new InGameMenu();
        }
        ToggleWindow(inGameMenu_);
    }
}
