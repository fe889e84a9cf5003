/*
 * Builds the left-side button column. AddLeftButton creates a button in the UiRoot's LeftSideGrid
 * and binds one callback to both its click and a hotkey, then lays the grid out again. Screen
 * resizes trigger the same layout. Init must run before AddLeftButton, because it fetches the
 * managers and the grid.
 */
using System;
using TelnoFen.Infrastructure;
using UnityEngine;

public class SideMenuManager : Singleton
{
    private PrefabsManager         prefabsManager_;
    private NGUIManager            NGUIManager_;

    private UIGrid                 LeftSideUIGrid;

    private InputManager           inputManager_;
    private UnityEvent             unityEvent_;

    public SideMenuManager()
    {
    }

    public override void Init()
    {
        SingletonManager.Get(out inputManager_);
        SingletonManager.Get(out prefabsManager_);
        SingletonManager.Get(out NGUIManager_);
        SingletonManager.Get(out unityEvent_);

        LeftSideUIGrid = NGUIManager_.UiRoot.LeftSideGrid;

        // Matches the 50-unit sprite height that AddLeftButton gives each button.
        LeftSideUIGrid.cellHeight = 50;
        unityEvent_.Subscribe(UnityEventType.ScreenResize, ResizeLeftSideUIGrid);
    }

    void ResizeLeftSideUIGrid()
    {
        UIRoot root = NGUIManager_.UiRoot.GetComponent<UIRoot>();    
        // With 20 buttons, cellHeight 50 and maxPerLine 1, the estimate is 1000; if the root's
        // activeHeight is 768, maxPerLine becomes 2. Each call adds at most one, and the value
        // never decreases.
        float totalHeight = LeftSideUIGrid.cellHeight * LeftSideUIGrid.gameObject.transform.childCount / LeftSideUIGrid.maxPerLine;
        if (totalHeight > root.activeHeight)    
            LeftSideUIGrid.maxPerLine++;
        LeftSideUIGrid.Reposition();
    }

    internal void AddLeftButton(string title, KeyCode hotKey, EventDelegate.Callback action)
    {
        // Off mobile the hotkey is appended, so "Map" with KeyCode.M reads "Map (M)".
        title = CompileConstants.MOBILE ? title : $"{title} ({hotKey.ToString()})";
        var button = prefabsManager_.InstantiateNGUIInAndSetUIText<UIButton>(PrefabNamesNGUI.UIButton, NGUIManager_.UiRoot.LeftSideGrid.gameObject, title);
        EventDelegate.Set(button.onClick, action);
        button.GetComponent<UISprite>().height = 50;

        inputManager_.AddHotkey(hotKey, action);

        ResizeLeftSideUIGrid();
    }
}
