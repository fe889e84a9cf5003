/*
 * Shows the PvP island instances as rows with name, player count, countdown and a join button.
 * Construction subscribes to the manager's PVPInstancesReceived event and creates two repeating
 * timers: a fast one that refreshes countdowns and join availability, and a slower one that asks
 * the manager for instances of islandId_. ViewChanged starts the timers when the window is shown
 * and stops them when it is hidden. Each received list is mapped onto a pool of reused buttons,
 * which grows or hides rows to match the count before the data is rebound.
 */
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.Infrastructure;
using TelnoFen.MagicCraft.Managers;
using TelnoFen.Utils;
using TelnoFen.Utils.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;

class SelectIslandWindow : GameWindow
{
    private PrefabsManager prefabsManager_;
    private NGUIManager nguiManager_;
    private PVPInstancesManager pvpInstancesManager_;
    private TimeManager timeManager_;

    /// <summary>
    /// Stays -1 until SetIsland gives another id, and is passed as-is to GetPVPInstances on each
    /// update tick.
    /// </summary>
    private int islandId_ = -1;
    
    private UnityTimer timer_;
    private UnityTimer updateTimer_;
    private SelectIslandWindowHierarchy windowHierarchy_;
    private List<SelectIslandButtonHierarchy> islandButtons;

    public SelectIslandWindow() : base(true, true)
    {
        SingletonManager.Get(out prefabsManager_);

        SingletonManager.Get(out nguiManager_);
        SingletonManager.Get(out pvpInstancesManager_);
        SingletonManager.Get(out timeManager_);

        windowHierarchy_ = prefabsManager_.InstantiateNGUIIn<SelectIslandWindowHierarchy>(PrefabNamesNGUI.UISelectIslandWindow, nguiManager_.UiRoot.gameObject);
        SetContent(windowHierarchy_.transform, true);
        windowHierarchy_.LabelName.text = Localisations.Get("UI_SelectIslandWindow_Name");
        windowHierarchy_.LabelPlayersCount.text = Localisations.Get("UI_SelectIslandWindow_PlayersCount");
        windowHierarchy_.LabelIslandHealth.text = Localisations.Get("UI_SelectIslandWindow_IslandHealth");
        windowHierarchy_.LabelTimeLeft.text = Localisations.Get("UI_SelectIslandWindow_TimeLeft");

        this.islandButtons = new List<SelectIslandButtonHierarchy>();

        pvpInstancesManager_.PVPInstancesReceived += OnPVPInstancesReceived;
        timer_ = new UnityTimer(1f);
        timer_.repeat = true;
        timer_.Completeted += HandleTimer;
        updateTimer_ = new UnityTimer(5);
        updateTimer_.repeat = true;
        updateTimer_.Completeted += HandleUpdateTimer;
        ViewChanged += SelectIslandWindow_ViewChanged; ;
    }

    void SelectIslandWindow_ViewChanged(object sender, BoolEventArguments e)
    {
        if (Visible)
        {
            timer_.Start();
            updateTimer_.Start();
            
        }

        // On hide, the table is relaid out and the scroll view reset, so the window reopens
        // scrolled to its start.
        if (!Visible)
        {
            timer_.Stop();
            updateTimer_.Stop();
            windowHierarchy_.IslandsTable.Reposition();
            windowHierarchy_.IslandsScrollView.ResetPosition();
        }
    }

    /// <summary>
    /// Takes effect only on the next update-timer tick; nothing is requested immediately.
    /// </summary>
    public void SetIsland(string description, int id = -1)
    {
        islandId_ = id;
        windowHierarchy_.Description.text = description;
    }

    void OnPVPInstancesReceived(object sender, EventArgs e)
    {
        UpdatePvpInstances();
    }

    void HandleUpdateTimer()
    {
        pvpInstancesManager_.GetPVPInstances(islandId_, false);
    }

    void HandleTimer()
    {
        var time = timeManager_.CurrentTimestamp;
        foreach (var island in islandButtons)
        {
            // Rows with endTime 0 have no countdown and are never locked, also when the row last
            // showed a copy that was closing.
            if (island.endTime != 0)
            {
                island.TimeLeftLabel.text = TimeUtils.GetTimeLeft(time, island.endTime);
                var timeLeft = TimeUtils.GetSecondsLeft(time, island.endTime);
                // A forbidTimeLeft of 0 never locks a row. With forbidTimeLeft 60, a row 45
                // seconds from endTime turns red, hides Join and shows the destruction text; at
                // 120 seconds it stays white with Join shown.
                if (timeLeft <= island.forbidTimeLeft && island.forbidTimeLeft != 0)
                {
                    island.TimeLeftLabel.color = Color.red;
                    island.JoinButton.gameObject.SwitchActive(false);
                    island.UnderDestructionLabel.text = Localisations.Get("UI_Island_Destruction");
                }
                else
                {
                    island.UnderDestructionLabel.text = string.Empty;
                    island.TimeLeftLabel.color = Color.white;
                    island.JoinButton.gameObject.SwitchActive(true);
                }
            }
            else
            {
                island.TimeLeftLabel.text = string.Empty;
                island.UnderDestructionLabel.text = string.Empty;
                island.TimeLeftLabel.color = Color.white;
                island.JoinButton.gameObject.SwitchActive(true);
            }
        }
    }

    void UpdatePvpInstances()
    {
        // Laid out both before and after rebinding; the scroll view is reset each time a new list
        // arrives.
        windowHierarchy_.IslandsTable.Reposition();
        windowHierarchy_.IslandsScrollView.ResetPosition();

        var delta = pvpInstancesManager_.PVPInstances.Values.Count - islandButtons.Count;
        // Buttons are only ever added or hidden here, never destroyed, so the pool keeps its
        // largest size. With 5 buttons and 3 instances, delta is -2 and indices 3 and 4 (i >= 3)
        // are hidden.
        if (delta > 0)
        {
            for (int i = 0; i < delta; i++)
            {
                var button = prefabsManager_.InstantiateNGUIIn<SelectIslandButtonHierarchy>(PrefabNamesNGUI.UISelectIslandButton, windowHierarchy_.IslandsTable.gameObject);
                islandButtons.Add(button);
            }
        }
        else if (delta < 0)
        {
            for (int i = 0; i < islandButtons.Count; i++)
            {
                if (i >= islandButtons.Count + delta)
                    islandButtons[i].gameObject.SetActive(false);
            }
        }

        var buttonIndex = 0;
        foreach (var item in pvpInstancesManager_.PVPInstances.Values)
        {
            var button = islandButtons[buttonIndex];
            // Reactivates rows hidden by an earlier, shorter list.
            button.gameObject.SetActive(true);
            CommonIslandsEntries entry;
            if (ContentMap.CommonIslands.TryGetValue(item.islandId, out entry))
            {
                button.NameLabel.text = entry.title + " " + item.forkId;
            }
            else
            {
                // An islandId unknown to ContentMap.CommonIslands shows only the forkId.
                button.NameLabel.text = item.forkId;
            }
            
            button.PlayersNumberLabel.text = item.players.ToString();
            button.forkId = item.forkId;
            button.endTime = item.endTime;
            button.forbidTimeLeft = item.forbidTimeLeft;
            button.JoinLabel.text = Localisations.Get("UI_JOIN");
            // EventDelegate.Set replaces the previous click handler, so a reused button does not
            // pile up join callbacks.
            EventDelegate.Set(button.JoinButton.onClick, new EventDelegate.Callback(() =>
            {
                JoinClick(button);
            }));
            buttonIndex++;
        }

        windowHierarchy_.IslandsTable.Reposition();
        windowHierarchy_.IslandsScrollView.ResetPosition();

        // Runs the countdown pass at once so new rows show their time and lock state without
        // waiting for the next tick.
        HandleTimer();

    }

    void JoinClick(SelectIslandButtonHierarchy button)
    {
        pvpInstancesManager_.EnterPVP(button.forkId);
    }

    void ClearInstances()
    {
        foreach (var island in islandButtons)
        {
            // Unity's overloaded null check skips buttons whose objects are already destroyed.
            if (island != null)
                UnityEngine.Object.Destroy(island.gameObject);
        }
        islandButtons.Clear();
    }

    /// <summary>
    /// Stops both timers, detaches their handlers and the instances handler, and destroys every pooled button.
    /// </summary>
    public override void Clear()
    {
        timer_.Stop();
        timer_.Completeted -= HandleTimer;
        updateTimer_.Stop();
        updateTimer_.Completeted -= HandleUpdateTimer;
        pvpInstancesManager_.PVPInstancesReceived -= OnPVPInstancesReceived;
        ClearInstances();
    }
}
