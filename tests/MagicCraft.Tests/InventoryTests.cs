/*
 * Tests the inventory, crafting and building rules at three levels over the content of the local
 * Backend. InventoryTests calls SlotManager, CraftManager and BuildingsManager directly.
 * InventoryJobTests registers by hand the services the windows use and plays the island's windows
 * through keys, clicks, drags and frames; it starts a Backend only for online tests.
 * InventoryIslandTests launches the whole game against its own Backend and checks each UI step on
 * the backend's copy of the inventory. The first two classes record manager events as short
 * strings in order, so a test can compare a whole sequence at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BackendStandIn;
using Interlace.Amf;
using TelnoFen;
using TelnoFen.Infrastructure;
using TelnoFen.Infrastructure.SingletonManagerCore;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Actors;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.Data;
using TelnoFen.MagicCraft.GameStates;
using TelnoFen.MagicCraft.Infrastructure;
using TelnoFen.MagicCraft.Logic;
using TelnoFen.MagicCraft.Managers;
using TelnoFen.MagicCraft.Models;
using TelnoFen.MagicCraft.Network.Server;
using TelnoFen.VoxelEngine;
using UnityEngine;
using Xunit;
using static TestFrames;

/// <summary>
/// The slot, craft and building rules as the managers join them, over the backend stand-in's
/// content (log 4, planks 5, workbench 6 = building 1, storage 7 = building 4, stick 10, pickaxe 11;
/// recipe 1: a log gives 4 planks anywhere, recipe 4: the pickaxe, at a workbench only).
/// </summary>
public class InventoryTests : IDisposable
{
    readonly SlotManager slots_;
    readonly CraftManager craft_;
    readonly BuildingsManager buildings_;
    readonly List<string> events_ = new List<string>();

    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets freshly loaded content, a new
    /// registry and new managers. Dispose clears the registry afterwards.
    /// </summary>
    public InventoryTests()
    {
        LoadContent();
        SingletonManager.Dispose();
        SingletonManager.Init("inventory");
        slots_ = SingletonManager.Add<SlotManager>(false);
        craft_ = SingletonManager.Add<CraftManager>(false);
        buildings_ = SingletonManager.Add<BuildingsManager>(false);
        // The managers reach the DataLoaded phase before any handler is attached, so nothing
        // raised during setup lands in events_.
        SingletonManager.InitiatePhase(SingletonPhase.DataLoaded);
        slots_.SlotContentsMoved += (s, e) => events_.Add($"move {e.SlotFrom}>{e.SlotTo} {e.Artikul}x{e.Count}");
        slots_.SlotContentsSwapped += (s, e) => events_.Add($"swap {e.SlotFrom}>{e.SlotTo}");
        slots_.CraftSlotAdded += (s, e) => events_.Add($"craft+ {e.Slot} {e.Artikul}x{e.Count} {e.BuildingRef}");
        slots_.CraftSlotDeleted += (s, e) => events_.Add($"craft- {e.Slot} {e.Artikul}x{e.Count} {e.BuildingRef}");
        slots_.OnDropItemToLoot += (s, e) => events_.Add($"drop {e.FromRef} {e.ArticulId}x{e.Count} {e.IsDropFromCraft}");
        craft_.OnCraftDropItem += (s, e) => events_.Add($"drop {e.FromRef} {e.ArticulId}x{e.Count} {e.IsDropFromCraft}");
        craft_.OnCraftGetResult += (s, e) => events_.Add($"craft {e.RecipeId} {e.BuildingRef} {e.ArticulId}x{e.Count} {e.CraftCount} {e.SlotId}");
    }

    public void Dispose() => SingletonManager.Dispose();

    /// <summary>The backend stand-in's content, in English; the texts of Localisations are kept.</summary>
    internal static void LoadContent()
    {
        var texts = Localisations.vocabulary;
        // Encodes a server state read from the default data folder as deploy data for "en", reads
        // it back as AMF and loads its associative elements into ContentMap.
        new ContentMap().SetValues(((AmfArray)AmfReader.Deserialize(Deploy.Encode(new ServerState(Backend.DefaultDataFolder), "en"))).AssociativeElements);
        Localisations.vocabulary = texts;
    }

    /// <summary>
    /// Writes the slot with the given code and returns its model. With the default arguments it
    /// empties the slot, which tests use to get an empty target.
    /// </summary>
    SlotModel Slot(string code, ushort artikul = 0, int count = 0)
    {
        SlotLogic.SetSlot(slots_.slots, code, artikul, count);
        return SlotLogic.GetSlotByCode(slots_.slots, code);
    }

    static string Show(SlotModel slot) => slot.IsEmpty ? "-" : slot.artikul + "x" + slot.count;

    [Fact]
    public void SlotRules_MoveUpToStack_SwapOnlyWholeUnlikeStacks()
    {
        // The sections as built: eight quickbar slots under 'p', and sixteen each under 'b' and
        // 's'.
        Assert.Equal(new[] { 8, 16, 16 }, new[] { slots_.slots['p'].Count, slots_.slots['b'].Count, slots_.slots['s'].Count });
        SlotModel logs = Slot("p0", 4, 30), planks = Slot("b1", 5, 62), more = Slot("s2", 5, 10), empty = Slot("b5");

        slots_.MoveSlotContents(more, planks, 10);     // only 2 fit: 8 stay
        slots_.MoveSlotContents(logs, more, 5);        // part of a stack onto unlike items: refused
        // Whole stacks of unlike items do swap. logs becomes 5x8 and more becomes 4x30, with one
        // swap event.
        slots_.SwapSlotsContents(logs, more);
        // 3 of the 8 planks now in p0 go to the empty b5, which leaves 5x5 behind.
        slots_.MoveSlotContents(logs, empty, 3);
        slots_.MoveSlotContents(planks, Slot("b6", 5, 64), 1);  // a full stack: refused

        Assert.Equal(new[] { "5x5", "5x64", "4x30", "5x3" }, new[] { Show(logs), Show(planks), Show(more), Show(empty) });
        // Refused moves raise no event, so only three lines are recorded. The 64 cap comes from
        // the first move: 62 + 10 would overflow, so only 2 moved.
        Assert.Equal(new[] { "move s2>b1 5x2", "swap p0>s2", "move p0>b5 5x3" }, events_);
        int accepted;
        // Moving a slot onto itself and moving out of an empty slot both come back from the check
        // as Error.
        Assert.Equal(MoveSwapError.Error, SlotLogic.CanMoveSwapSlot(logs, logs, 1, out accepted));
        Assert.Equal(MoveSwapError.Error, SlotLogic.CanMoveSwapSlot(empty, logs, 9, out accepted));
    }

    [Fact]
    public void LootAndPickup_SlotFound_StackThenEmpty_DropEmptiesSlot()
    {
        Slot("p0", 3, 10);
        Slot("p1", 5, 63);
        Slot("b2", 5, 10);
        SlotModel found;
        // p1 holds like items but has room for only 1 of the 2, so it is skipped. The like stack
        // in b2 is chosen before the empty p2.
        Assert.True(slots_.GetFirstAvalibleSlot('p', 'b', 5, 2, out found));
        Assert.Equal("b2", found.name);
        // No stack holds artikul 4, so the first empty slot wins. Searching 'p' first, p0 and p1
        // are taken and p2 is free.
        Assert.True(slots_.GetFirstAvalibleSlot('p', 'b', 4, 2, out found));
        Assert.Equal("p2", found.name);

        slots_.DropSlotToLoot(Slot("p0"), false);      // empty: nothing
        // The drop event carries the source code b2, the whole 5x10 and false for a drop outside
        // crafting, and the slot is emptied.
        slots_.DropSlotToLoot(SlotLogic.GetSlotByCode(slots_.slots, "b2"), false);
        Assert.Equal(new[] { "drop b2 5x10 False" }, events_);
        Assert.True(SlotLogic.GetSlotByCode(slots_.slots, "b2").IsEmpty);
    }

    [Fact]
    public void BackpackCraft_MatchAnywhere_TakeResult_StatesAndServerEvents()
    {
        // The backpack grid is 2 by 2. Every other mediator here comes from a building ref.
        craft_.SelectMediator(CraftManager.BackpackMediator);
        CraftMediator grid = craft_.currentMediator;
        Assert.Equal(new[] { 2, 4 }, new[] { grid.sideSize, grid.craftSlotsCount });
        SlotModel logs = Slot("b0", 4, 3), target = Slot("p7", 5, 60);

        // Moving onto a craft cell raises CraftSlotAdded and not SlotContentsMoved. BuildingRef is
        // null for the backpack and prints as empty.
        slots_.MoveSlotContents(logs, grid.craftSlots[1][1], 3);
        grid.CheckForRecipe();
        Assert.Equal(CraftState.CanCraft, grid.craftState);
        // The result shows every craft the grid allows: 3 logs at 4 planks each is 5x12.
        Assert.Equal("5x12", Show(grid.resultCraftSlot));

        grid.TakeCraftResult(Slot("p6", 4, 1));         // unlike items: nothing
        // The target has room for 64 - 60 = 4 planks, one craft's worth. It takes 5x4, one log is
        // used, and the result drops to the 8 the 2 logs left can make.
        grid.TakeCraftResult(target);                   // room for one craft only
        Assert.Equal(new[] { "5x64", "4x2", "5x8" }, new[] { Show(target), Show(grid.craftSlots[1][1]), Show(grid.resultCraftSlot) });

        // Moving the logs out raises CraftSlotDeleted, which names the backpack slot b0 and the
        // 4x2 that left the grid.
        slots_.MoveSlotContents(grid.craftSlots[1][1], logs, 2);
        // The move does not recompute the state; it stays CanCraft until CheckForRecipe runs
        // again.
        Assert.Equal(CraftState.CanCraft, grid.craftState);
        grid.CheckForRecipe();
        Assert.Equal(CraftState.Initial, grid.craftState);
        Assert.True(grid.resultCraftSlot.IsEmpty);
        Assert.Equal(new[] { "craft+ b0 4x3 ", "craft 1  5x4 1 p7", "craft- b0 4x2 " }, events_);
    }

    [Fact]
    public void Buildings_WorkbenchOpensItsGrid_StorageOpensStorage_RecipesNeedTheirBuilding()
    {
        int craftWindows = 0, storageWindows = 0;
        buildings_.OpenCraftWindow += (s, e) => craftWindows++;
        buildings_.OpenStorageWindow += (s, e) => storageWindows++;
        // A building is added by ref, type and block position. Here each ref spells its position.
        buildings_.AddBuilding("10_5_10", 1, 10, 5, 10);
        buildings_.AddBuilding("12_5_10", 4, 12, 5, 10);
        buildings_.AddBuilding("14_5_10", 2, 14, 5, 10);

        // The stove goes first and the workbench second, so currentMediator ends on the workbench.
        // Both grids get the same layout: planks across the top row and sticks down the middle
        // column.
        foreach (string building in new[] { "14_5_10", "10_5_10" })
        {
            if (building == "14_5_10")
                craft_.SelectMediator(building);      // a stove: no recipes, only opened as a grid here
            else
                buildings_.OpenBuilding(building);
            var cells = craft_.currentMediator.craftSlots;
            // b0 and b1 are refilled on each pass, so the second grid is filled just like the
            // first.
            SlotModel planks = Slot("b0", 5, 3), sticks = Slot("b1", 10, 2);
            for (int x = 0; x < 3; x++)
                slots_.MoveSlotContents(planks, cells[0][x], 1);
            slots_.MoveSlotContents(sticks, cells[1][1], 1);
            slots_.MoveSlotContents(sticks, cells[2][1], 1);
            craft_.currentMediator.CheckForRecipe();
        }
        // Only OpenBuilding raised OpenCraftWindow, once. SelectMediator on the stove raised no
        // window event.
        Assert.Equal(new[] { 3, 1, 0 }, new[] { craft_.currentMediator.sideSize, craftWindows, storageWindows });
        Assert.Equal("11x1", Show(craft_.currentMediator.resultCraftSlot));
        Assert.Contains("craft+ b1 10x1 10_5_10", events_);

        // Drops the workbench grid's consumables, tagged with its ref and flagged as coming from
        // crafting, and empties its result.
        craft_.DropCraftConsumables();
        Assert.Contains("drop 10_5_10 5x1 True", events_);
        Assert.True(craft_.currentMediator.resultCraftSlot.IsEmpty);
        // The stove's grid still holds what the first pass put there, so each building's mediator
        // keeps its own cells.
        craft_.SelectMediator("14_5_10");
        Assert.Equal(CraftState.Initial, craft_.currentMediator.craftState);
        Assert.Equal("5x1", Show(craft_.currentMediator.craftSlots[0][2]));

        // The storage building raises OpenStorageWindow. An unknown ref opens nothing and raises
        // no window event.
        buildings_.OpenBuilding("12_5_10");
        buildings_.OpenBuilding("nowhere");
        Assert.Equal(new[] { 1, 1 }, new[] { craftWindows, storageWindows });
    }
}

/// <summary>
/// The island's windows as PlayerWindowsManager builds them, played through their views (keys,
/// clicks, drags), over the backend stand-in's content; the server commands through the game's
/// Server against the backend stand-in.
/// </summary>
public class InventoryJobTests : IDisposable
{
    readonly List<string> events_ = new List<string>();
    Backend backend_;
    Character hero_;
    SlotManager slots_;
    PlayerWindowsManager windows_;

    /// <summary>
    /// NextPVP is read through the type, not through the registry, so it outlives Dispose and is
    /// reset here for the next test.
    /// </summary>
    public void Dispose()
    {
        SingletonManager.Dispose();
        backend_?.Stop();
        new PVPInstancesManager().SetNextPVP(null);
    }

    void Start(GameStateType type, bool admin = false, bool online = false)
    {
        // Each start gets its own run folder under a new Guid, so tests share no saved files.
        Host.Boot(Path.Combine(AppContext.BaseDirectory, "Resources"), Path.Combine(Path.GetTempPath(), "inventory-tests", Guid.NewGuid().ToString("N")));
        RuntimePersistanceManager.Init();
        DataStorage.version = Resources.Load<TextAsset>("version").text;
        Localisations.Init();
        if (online)
        {
            // The backend is started with port 0, and the Port it reports then points both the
            // auth and deploy URLs at it.
            backend_ = Backend.Start(0, Backend.DefaultDataFolder);
            ServerConfig.AUTH_BASE_URL = ServerConfig.DEPLOY_BASE_URL = "127.0.0.1:" + backend_.Port;
        }
        InventoryTests.LoadContent();
        SingletonManager.Dispose();
        SingletonManager.Init("inventory jobs");
        AddEvents();
        var session = new AutoSessionManager();
        // One AutoSessionManager is registered under its own type and as SessionManager, so
        // lookups of either type return the same instance.
        SingletonManager.Add(session, true);
        SingletonManager.Add<SessionManager>(session, true);
        SingletonManager.Add<PermanentUnityEvent>(true);
        SingletonManager.Add<QueueManager>(false);
        SingletonManager.Add<HttpService>(false);
        SingletonManager.Add<NGUIManager>(false);
        SingletonManager.Add<LoadingScreenManager>(false);
        SingletonManager.Add<CameraManager>(false);
        SingletonManager.Add<PrefabsManager>(false);
        SingletonManager.Add<CursorManager>(false);
        SingletonManager.Add<InputManager>(false);
        SingletonManager.Add<WindowsManager>(false);
        SingletonManager.Add<SideMenuManager>(false);
        slots_ = SingletonManager.Add<SlotManager>(false);
        SingletonManager.Add<CraftManager>(false);
        SingletonManager.Add<BuildingsManager>(false);
        SingletonManager.Add<TimeManager>(false);
        SingletonManager.Add<LuaClientServerLogic>(false);
        SingletonManager.Add<Server>(SingletonManager.Get<LuaClientServerLogic>(), false);
        SingletonManager.Add<PVPInstancesManager>(false);
        SingletonManager.Add(new GameState { type = type }, false);
        SingletonManager.InitiatePhase(SingletonPhase.Init);
        // The voxel, debug and shape services are added only after the Init phase has run for the
        // others.
        SingletonManager.Add<VoxelManager>(false);
        SingletonManager.Add<VoxelDebug>(false);
        SingletonManager.Add<TelnoFen.ShapeEngine.ShapeManager>(false);
        // OnDataLoaded is called directly on the slot and craft managers, so only these two get
        // their data-loaded step.
        slots_.OnDataLoaded();
        Get<CraftManager>().OnDataLoaded();
        // isAdmin gates the admin-only key P that the select-island and other-island tests press.
        slots_.isAdmin = admin;
        if (online)
            EnterRealm();
        // The handlers attach after setup and the online entry, so events_ holds only what the
        // test itself causes.
        slots_.SlotContentsMoved += (s, e) => events_.Add($"move {e.SlotFrom}>{e.SlotTo} {e.Artikul}x{e.Count}");
        slots_.SlotContentsSwapped += (s, e) => events_.Add($"swap {e.SlotFrom}>{e.SlotTo}");
        slots_.CraftSlotAdded += (s, e) => events_.Add($"craft+ {e.Slot} {e.Artikul}x{e.Count}");
        slots_.OnDropItemToLoot += (s, e) => events_.Add($"drop {e.FromRef} {e.ArticulId}x{e.Count}");
        Get<CraftManager>().OnCraftDropItem += (s, e) => events_.Add($"drop {e.FromRef} {e.ArticulId}x{e.Count}");
        Get<CraftManager>().OnCraftGetResult += (s, e) => events_.Add($"craft {e.RecipeId} {e.ArticulId}x{e.Count} {e.CraftCount} {e.SlotId}");
        windows_ = new PlayerWindowsManager();
        // One frame after PlayerWindowsManager is built, so its windows are in place before the
        // first key or click.
        Host.Frame();
    }

    /// <summary>A hero of the backend whose sid and realm the game's session holds.</summary>
    void EnterRealm()
    {
        // The same user, session and character then exist on the backend and are known to the
        // game's session.
        User user = backend_.State.AddUser("hero@mail.com", "secret1", false);
        Session session = backend_.State.OpenSession(user);
        hero_ = backend_.State.AddCharacter(user, backend_.State.Realms[0], "Hero");
        var sessionManager = Get<SessionManager>();
        sessionManager.SetSesstionUser(user.userId, session.sid);
        HttpCommandTask task = sessionManager.ServerEnter(new TelnoFen.MagicCraft.Authorization.RealmData { id = backend_.State.Realms[0].id });
        bool done = false;
        task.Completed += (s, e) => done = true;
        // Pumps frames until the enter request completes. ReadServerEnter must then accept its
        // reply.
        Assert.True(Pump(() => done));
        Assert.True(sessionManager.ReadServerEnter(task));
        // The character is tied to the backend session after entering. InventoryOf(hero_) reads
        // the inventory through it later.
        session.character = hero_;
    }

    static T Get<T>() where T : Singleton => SingletonManager.Get<T>();

    /// <summary>
    /// Uses Unity's default for GetComponentsInChildren, which leaves out inactive children.
    /// </summary>
    static T[] Views<T>(Component table) where T : Component => table.GetComponentsInChildren<T>();

    /// <summary>
    /// Calls the OnClick handler the way a UI click would.
    /// </summary>
    static void Click(Component c) => c.SendMessage("OnClick");

    /// <summary>
    /// Two frames after the press, so the key is handled and the windows it opens or closes are
    /// updated.
    /// </summary>
    static void Key(KeyCode key)
    {
        Host.PressKey(key);
        Host.Frames(2);
    }

    /// <summary>
    /// The axis is set back to 0 after one frame, or every later frame would keep scrolling.
    /// </summary>
    static void Scroll(float wheel)
    {
        Host.SetAxis("Mouse ScrollWheel", wheel);
        Host.Frame();
        Host.SetAxis("Mouse ScrollWheel", 0f);
    }

    /// <summary>
    /// Unlike the manager-level helper, this one refreshes the slot views so the labels show the
    /// new contents.
    /// </summary>
    SlotModel Slot(string code, ushort artikul = 0, int count = 0)
    {
        SlotLogic.SetSlot(slots_.slots, code, artikul, count);
        slots_.UpdateSlotsView();
        return SlotLogic.GetSlotByCode(slots_.slots, code);
    }

    static string Show(SlotModel slot) => slot.IsEmpty ? "-" : slot.artikul + "x" + slot.count;

    [Fact]
    public void Inventory_KeyE_DragMovesAndSwaps_DropOutsideGoesToLoot()
    {
        Start(GameStateType.PrivateIsland);
        Slot("b0", 4, 10);
        Slot("b1", 5, 3);

        Key(KeyCode.E);
        Assert.NotNull(Visible<InventoryWindowHierarchy>());
        Assert.Null(Get<CraftManager>().currentMediator.buildingRef);
        var bag = Views<BackpackUISlot>(Visible<BackpackSubwindowHierarchy>().ContentsTable);
        Assert.Equal(16, bag.Length);
        Assert.Equal("10", bag[0].label.text);

        // b2 is empty, so all ten logs move: "move b0>b2 4x10".
        Drag(bag[0], bag[2]);
        // Planks onto logs are unlike whole stacks, so they swap. b1 now shows 10 and b2 shows 3.
        Drag(bag[1], bag[2]);
        Assert.Equal(new[] { "", "10", "3" }, bag.Take(3).Select(v => v.label.text));
        // Dropping on the window's drop surface sends b1's logs, now 4x10, to loot.
        Drag(bag[1], bag[1].GetComponentInParent<BasicWindowHierarchy>().dropSurface);
        Click(bag[2]);
        // Tapping b2 selects it and shows its description, "Planks".
        Click(bag[3]);                                   // tap-to-move: the picked planks go here
        Assert.Equal("Planks", Visible<BackpackSubwindowHierarchy>().DescriptionLabel.text);

        Key(KeyCode.E);
        Assert.Null(Visible<InventoryWindowHierarchy>());
        // The second E closes the window. The four lines follow the drag, swap, drop and tap steps
        // in order.
        Assert.Equal(new[] { "move b0>b2 4x10", "swap b1>b2", "drop b1 4x10", "move b2>b3 5x3" }, events_);
    }

    [Fact]
    public void QuickBar_NumberKey_Wheel_Click_SelectTheHandSlot()
    {
        Start(GameStateType.PrivateIsland);
        Slot("p2", 4, 5);
        var panel = Visible<PlayerPanelHierarchy>();
        var bar = Views<PlayerPanelUISlot>(panel.Table);
        Assert.Equal("1", bar[0].bindKeyLabel.text);

        // Alpha3 selects the third quickbar slot, index 2, so p2 with its logs becomes the hand
        // slot.
        Key(KeyCode.Alpha3);
        Assert.Equal("p2", slots_.SelectedSlot.name);
        Assert.Equal("Log", panel.DescriptionLabel.text);
        Assert.Equal(new[] { false, false, true }, bar.Take(3).Select(v => v.selectionToggle.value));
        // A positive wheel moves the selection forward by one, from p2 to p3.
        Scroll(0.1f);
        Assert.Equal("p3", slots_.SelectedSlot.name);
        Key(KeyCode.Alpha1);
        // From p0 a negative wheel wraps around to the last of the eight slots, p7.
        Scroll(-0.1f);
        Assert.Equal("p7", slots_.SelectedSlot.name);
        Click(bar[5]);
        Assert.Equal("p5", slots_.SelectedSlot.name);
        Assert.True(bar[5].selectionToggle.value);
    }

    [Fact]
    public void BackpackCraft_GridMatches_ResultDraggedOut_LeftoverDroppedOnClose()
    {
        Start(GameStateType.PrivateIsland);
        Slot("b0", 4, 2);
        Slot("b1", 4, 1);
        Key(KeyCode.E);
        // The craft button swaps the backpack page for the craft page, whose backpack has its own
        // table.
        Click(Visible<InventoryWindowHierarchy>().craftButton);
        var page = Visible<CraftSubwindowHierarchy>();
        Assert.Null(Visible<BackpackSubwindowHierarchy>());
        var cells = Views<CraftUISlot>(page.CraftContentsTable);
        var bag = Views<BackpackUISlot>(page.BackpackContentsTable);
        Assert.Equal(new[] { 4, 2 }, new[] { cells.Length, page.CraftContentsTable.columns });

        // Both logs go into the last cell. The result shows 2 × 4 = 8 planks and can be dragged.
        Drag(bag[0], cells[3]);
        Assert.Equal("8", page.CraftResultSlot.label.text);
        Assert.True(page.CraftResultSlot.IsMovable);
        // Taking the result into b4 crafts twice at once ("craft 1 5x8 2 b4"), uses both logs, and
        // leaves the result empty and not movable.
        Drag(page.CraftResultSlot, bag[4]);
        Assert.Equal(new[] { "8", "" }, new[] { bag[4].label.text, cells[3].label.text });
        Assert.False(page.CraftResultSlot.IsMovable);
        Drag(bag[1], cells[0]);
        // Closing with a log still in the grid drops it to loot. FromRef is empty because the
        // backpack grid has no building ref.
        Key(KeyCode.E);

        Assert.Equal(new[] { "craft+ b0 4x2", "craft 1 5x8 2 b4", "craft+ b1 4x1", "drop  4x1" }, events_);
    }

    [Fact]
    public void Buildings_WorkbenchOpensItsCraftWindow_StorageItsStorageWindow()
    {
        Start(GameStateType.PrivateIsland);
        var buildings = Get<BuildingsManager>();
        buildings.AddBuilding("10_5_10", 1, 10, 5, 10);
        buildings.AddBuilding("12_5_10", 4, 12, 5, 10);

        // A workbench opens the craft window with a 3 by 3 grid and makes its ref the current
        // mediator's buildingRef.
        buildings.OpenBuilding("10_5_10");
        Assert.NotNull(Visible<CraftWindowHierarchy>());
        var page = Visible<CraftSubwindowHierarchy>();
        Assert.Equal(new[] { 9, 3 }, new[] { Views<CraftUISlot>(page.CraftContentsTable).Length, page.CraftContentsTable.columns });
        Assert.Equal("10_5_10", Get<CraftManager>().currentMediator.buildingRef);

        Slot("b0", 4, 5);
        // Opening the storage closes the craft window and shows the storage window with both the
        // backpack and storage tables.
        buildings.OpenBuilding("12_5_10");
        Assert.Null(Visible<CraftWindowHierarchy>());
        var storage = Visible<StorageWindowHierarchy>();
        // Dragging from the backpack's first view to the storage's fourth moves b0 into s3.
        Drag(Views<BackpackUISlot>(storage.BackpackContentsTable)[0], Views<BackpackUISlot>(storage.StorageContentsTable)[3]);
        Assert.Equal("5", Views<BackpackUISlot>(storage.StorageContentsTable)[3].label.text);
        Assert.Equal(new[] { "move b0>s3 4x5" }, events_);
    }

    [Fact]
    public void RecipeLibrary_FromTheCraftPage_RecipeShowsItsGridBuildingAndDescriptions()
    {
        Start(GameStateType.PrivateIsland);
        Key(KeyCode.E);
        Click(Visible<InventoryWindowHierarchy>().craftButton);
        Click(Visible<CraftSubwindowHierarchy>().RecipeLibraryButton);

        var library = Visible<RecipeLibraryHierarchy>();
        var buttons = Views<RecipeLibraryButtonHierarchy>(library.recipiesTable);
        // The library lists every recipe result in this order, and index 3 is the pickaxe.
        Assert.Equal(new[] { "Planks", "Stick", "Torch", "Pickaxe", "Axe", "Workbench", "Storage" }, buttons.Select(b => b.resultName.text));
        Click(buttons[3].button);

        var cells = Views<RecipeLibraryUISlot>(library.recipeConsumablesTable);
        // x is the column and y the row: planks across the top row, sticks at (1,1) and (1,2),
        // matching the layout in InventoryTests.
        Assert.Equal(new[] { "0,0", "1,0", "2,0", "1,1", "1,2" }, cells.Where(c => c.icon.enabled).Select(c => c.x + "," + c.y));
        // The pickaxe needs the workbench, which the required label names after the localised
        // prefix.
        Assert.Equal(Localisations.Get("UI_Required") + ": Workbench", library.requiredLabel.text);
        Click(cells[4]);
        Assert.Equal("Stick", library.descriptionLabel.text);
        Assert.True(cells[4].selection.enabled);
    }

    [Fact]
    public void SelectIsland_KeyP_ListsPvpCopies_JoinEntersOne()
    {
        Start(GameStateType.PrivateIsland, admin: true, online: true);
        // P opens the select-island window only for an admin. The rows then arrive from the
        // backend over several frames.
        Key(KeyCode.P);
        SelectIslandButtonHierarchy[] rows = null;
        Assert.True(Pump(() => (rows = Views<SelectIslandButtonHierarchy>(Visible<SelectIslandWindowHierarchy>().IslandsTable)).Length == 2));
        Assert.Equal(new[] { "Arena 1-1", "Lobby 2-2" }, rows.Select(r => r.NameLabel.text));
        Assert.True(rows[0].JoinButton.gameObject.activeSelf);
        int asked = backend_.State.CountRequests("POST realm/1 pvp_instances");
        // After 301 more frames the window asks the backend for the list again, so the request
        // count grows.
        Host.Frames(301);
        Assert.True(Pump(() => backend_.State.CountRequests("POST realm/1 pvp_instances") > asked));

        // Joining sets NextPVP to the chosen copy's fork and records that fork on the backend's
        // inventory.
        Click(rows[0].JoinButton);
        Assert.True(Pump(() => PVPInstancesManager.NextPVP != null));
        Assert.Equal("1-1", PVPInstancesManager.NextPVP.forkId);
        Assert.Equal("1-1", backend_.State.InventoryOf(hero_).PvpFork);
    }

    [Fact]
    public void SelectIsland_RowOfAClosingCopy_ReusedForACopyWithoutEnd_CanJoin()
    {
        Start(GameStateType.PrivateIsland, admin: true, online: true);
        // Aligns the client clock with the backend's, so the end time written below is judged
        // against the same now.
        Get<TimeManager>().SetStartTime(ServerState.Now);
        Key(KeyCode.P);
        SelectIslandButtonHierarchy[] rows = null;
        Assert.True(Pump(() => (rows = Views<SelectIslandButtonHierarchy>(Visible<SelectIslandWindowHierarchy>().IslandsTable)).Length == 2));
        // The backend serves requests on other threads, so its state is changed only under its
        // lock.
        lock (backend_.State)
            backend_.State.PvpInstances[0].endTime = ServerState.Now + 30;   // the Arena's copy, within its forbid time
        Assert.True(Pump(() => !rows[0].JoinButton.gameObject.activeSelf), "not locked");

        lock (backend_.State)
            backend_.State.PvpInstances.RemoveAt(0);                          // gone: the Lobby's copy takes its row
        Assert.True(Pump(() => rows[0].NameLabel.text == "Lobby 2-2"));
        Assert.True(rows[0].JoinButton.gameObject.activeSelf);
        // A copy with no end shows no destruction notice and no time left.
        Assert.Equal(new[] { "", "" }, new[] { rows[0].UnderDestructionLabel.text, rows[0].TimeLeftLabel.text });
    }

    [Fact]
    public void Rate_StarsCommentSend_RewardSlotsFilled_ThanksShown()
    {
        Start(GameStateType.PrivateIsland, online: true);
        windows_.ShowRateWindow();
        var rate = Visible<RateMeWindowHierarchy>();
        Host.Frame();
        // Three stars ask for a comment, and Send stays disabled until the message has text.
        Click(rate.Stars[2]);
        Assert.False(rate.ButtonSend.isEnabled);
        rate.MessageInput.value = "More blocks";
        Assert.True(rate.ButtonSend.isEnabled);
        // Sending closes the window and shows the thanks popup. The reward comes back from the
        // backend and fills p4 with 5x16, and the backend stores a rating of 3.
        Click(rate.ButtonSend);

        Assert.Null(Visible<RateMeWindowHierarchy>());
        Assert.Equal(Localisations.Get("UI_RateWindow_Thanks"), Get<NGUIManager>().UIPopUp.label.text);
        Assert.True(Pump(() => slots_.slots['p'][4].artikul == 5));
        Assert.Equal(16, slots_.slots['p'][4].count);
        Assert.Equal(3, backend_.State.InventoryOf(hero_).Rating);
    }

    [Fact]
    public void Rate_FourStars_GoToTheStoreRating()
    {
        Start(GameStateType.PrivateIsland, online: true);
        windows_.ShowRateWindow();
        var rate = Visible<RateMeWindowHierarchy>();
        Host.Frame();
        // With the fourth star no message is asked for: the form stays hidden at alpha 0 and the
        // rating reaches the backend without a send.
        Click(rate.Stars[3]);
        Assert.True(Pump(() => backend_.State.InventoryOf(hero_).Rating == 5));
        Assert.Equal(0f, rate.MessageForm.alpha);
    }

    [Fact]
    public void Server_SlotCraftAndLootCommands_ChangeWhatTheNextSyncShows()
    {
        Start(GameStateType.PrivateIsland, online: true);
        var server = Get<Server>();
        PlayerInventory inventory = backend_.State.InventoryOf(hero_);   // start: p0 4x16, p1 3x32, b0 13x8
        var errors = new List<string>();
        server.UnhandledError += (s, e) => errors.Add(e.Message);

        // From the start state, 6 of p0's 16 logs move to b3, which leaves 10 in p0.
        server.SendMoveSlot("p0", "b3", 4, 6);
        // The swap puts b0's 13x8 in p1 and p1's 3x32 in b0.
        server.SendSwapSlot("p1", "b0");
        // Two of b3's six logs go into the craft grid, so b3 syncs as 4x4.
        server.SendCraftItemAdd("b3", 4, 2, null);
        // An instant craft of recipe 1 puts 5x8 into b4.
        server.SendCraftGetInstantResult(1, null, 5, 8, 2, "b4");
        // The 10 logs left in p0 are dropped as loot id 7, which empties p0. The loot is then
        // moved and taken into s0, so s0 holds 4x10 and no loot is left.
        server.SendDropLoot("p0", 4, 10, new Vector3(1, 2, 3), 7);
        server.SendMoveLoot(4, new Vector3(1, 1, 3), 7);
        server.SendTakeLootAndPutToSlot(4, 7, "s0", 10);
        // Swapping a slot with itself is refused; it is the single error the test waits for.
        server.SendSwapSlot("p0", "p0");
        Assert.True(Pump(() => errors.Count > 0));

        // Writes the backend's inventory as the next sync would send it, then reads it into a
        // fresh slot dictionary with the game's own SlotLogic.
        var player = new Interlace.Amf.AmfObject();
        backend_.State.WriteInventory(hero_, player);
        var synced = new Dictionary<char, List<SlotModel>>();
        SlotLogic.InitSlots(synced, true, false);
        SlotLogic.FillPlayerSlots((Interlace.Amf.AmfArray)player.Properties["slots"], synced);
        SlotLogic.FillPlayerSlots((Interlace.Amf.AmfArray)player.Properties["storage"], synced);
        Assert.Equal(new[] { "-", "13x8", "3x32", "4x4", "5x8", "4x10" },
            new[] { "p0", "p1", "b0", "b3", "b4", "s0" }.Select(code => Show(SlotLogic.GetSlotByCode(synced, code))));
        Assert.Empty(inventory.Loot.lootItems);
        Assert.Single(errors);
    }

    [Fact]
    public void Hud_Countdown_SideMenuHotkeys_CrosshairFollowsTheCursor()
    {
        Start(GameStateType.PrivateIsland, admin: true);
        var root = Get<NGUIManager>().UiRoot;
        var time = Get<TimeManager>();
        time.SetStartTime(1000);
        // The end lies two time units past pvpStopThreshold. The label starts white and turns red
        // once the frames have advanced the clock into that threshold.
        time.SetEndTime(1000 + DataStorage.pvpStopThreshold + 2);
        Host.Frames(65);
        Assert.Equal(TelnoFen.Utils.TimeUtils.GetTimeLeft(time.CurrentTimestamp, time.EndTimestamp), root.TopCenterLabel.text);
        Assert.Equal(Color.white, root.TopCenterLabel.color);
        Host.Frames(180);
        Assert.Equal(Color.red, root.TopCenterLabel.color);

        var debug = Get<VoxelDebug>();
        Key(KeyCode.I);
        Assert.True(debug.active);
        Assert.Contains(Views<UIButton>(root.LeftSideGrid).Select(b => b.GetComponentInChildren<UILabel>().text), t => t.EndsWith("(P)"));

        int popups = 0;
        windows_.MessagePopupButtonClicked += (s, e) => popups++;
        // Clicking the popup's button raises MessagePopupButtonClicked once.
        Click(Get<NGUIManager>().UIPopUp.button);
        Assert.Equal(1, popups);

        var crossHair = root.GetComponentsInChildren<Transform>(true).First(t => t.name == "CrossHair");
        // Hiding the cursor shows the crosshair. Opening the inventory with E hides it again.
        Get<CursorManager>().SetVisiblePlease(this, false);
        Assert.True(crossHair.gameObject.activeSelf);
        Key(KeyCode.E);
        Assert.False(crossHair.gameObject.activeSelf);
    }

    [Fact]
    public void Menu_HudButton_SettingsVideoToggle_RestartReloads()
    {
        Start(GameStateType.PrivateIsland);
        // The top-left HUD button opens the in-game menu, whose rows are then found by their
        // localised text.
        Click(Get<NGUIManager>().UiRoot.TopLeftContainer.GetComponentInChildren<UIButton>());
        Row(Localisations.Get("UI_MainMenu_Settings"));
        Row(Localisations.Get("UI_InGameMenu_Video"));
        PersistanceManager.Get(out PersistanceUserSettings settings);
        bool ssao = settings.useSSAO;
        // The SSAO row's label shows the current value. Clicking it flips the saved setting and
        // relabels the row with the new value.
        UIButton toggle = Row(Localisations.Get("UI_InGameMenu_SSAO") + ": " + Localisations.Get(ssao ? "UI_InGameMenu_On" : "UI_InGameMenu_Off"));
        Assert.Equal(!ssao, settings.useSSAO);
        Assert.Equal(Localisations.Get("UI_InGameMenu_SSAO") + ": " + Localisations.Get(ssao ? "UI_InGameMenu_Off" : "UI_InGameMenu_On"), toggle.GetComponentInChildren<UILabel>().text);

        Row(Localisations.Get("UI_InGameMenu_RestartGame"));
        Click(Visible<UIDialogWindowHierarchy>().okButton);
        // Confirming the restart brings the game back to the Enter state.
        Assert.True(Pump(() => SingletonManager.TryGet(out GameState state) && state.type == GameStateType.Enter));
    }

    /// <summary>Clicks the visible menu row showing the text.</summary>
    static UIButton Row(string text)
    {
        // Searches every host root and takes the last active button whose label matches, so a row
        // in the most recently added window wins over an earlier one with the same text.
        UIButton row = Host.Roots.SelectMany(r => r.GetComponentsInChildren<UIButton>())
            .LastOrDefault(b => b.gameObject.activeInHierarchy && b.GetComponentInChildren<UILabel>().text == text);
        Assert.True(row != null, "no row " + text);
        Click(row);
        return row;
    }

    [Fact]
    public void OnAnotherPlayersIsland_AdminPvpKeyOpensNothing_ClearedWindowsLeaveTheCrosshair()
    {
        // Set before Start, since the other-island state reads this name.
        DataStorage.otherPlayerName = "Friend";
        Start(GameStateType.OtherPlayerIsland, admin: true);
        // On another player's island the admin P key opens no window and raises no host error.
        Key(KeyCode.P);
        Assert.Empty(Host.Errors);
        Assert.Null(Visible<SelectIslandWindowHierarchy>());

        var crossHair = Get<NGUIManager>().UiRoot.GetComponentsInChildren<Transform>(true).First(t => t.name == "CrossHair");
        Get<CursorManager>().SetVisiblePlease(this, false);
        Assert.True(crossHair.gameObject.activeSelf);
        // After the windows are cleared and the cursor is shown again, the crosshair stays active.
        windows_.Clear();
        Get<CursorManager>().SetVisiblePlease(this, true);
        Assert.True(crossHair.gameObject.activeSelf);
    }

    [Fact]
    public void Home_OnAnotherPlayersIsland_ObservingNotice_HomeButtonLoadsThePrivateIsland()
    {
        DataStorage.otherPlayerName = "Friend";
        Start(GameStateType.OtherPlayerIsland, online: true);
        var root = Get<NGUIManager>().UiRoot;
        // The top label shows the observing notice formatted with the other player's name. There
        // is no quickbar panel, and E opens no inventory.
        Assert.Equal(string.Format(Localisations.Get("UI_Observing_Other_Player_Island"), "Friend"), root.TopCenterLabel.text);
        Assert.Null(Visible<PlayerPanelHierarchy>());
        Key(KeyCode.E);
        Assert.Null(Visible<InventoryWindowHierarchy>());

        Click(root.BottomCenterContainer.GetComponentInChildren<UIButton>());
        // The home button loads the player's own island. On failure the message lists the backend
        // requests, the host errors and the state reached.
        Assert.True(Pump(() => SingletonManager.TryGet(out GameState state) && state.type == GameStateType.PrivateIsland && Visible<PlayerPanelHierarchy>() != null, 30000), string.Join("|", backend_.State.Requests) + " // " + string.Join("|", Host.Errors.Select(e => e.ToString())) + " // " + (SingletonManager.TryGet(out GameState st) ? st.type.ToString() : "-"));
    }
}

/// <summary>
/// The inventory on the player's island, the game started by its Executer with a saved session
/// against the backend stand-in (start: p0 log x16, p1 stone x32, p2 workbench, p3 storage, b0 coal
/// x8; ground at y 64, the player at (64, 65, 64)).
/// </summary>
public class InventoryIslandTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own Backend, stopped in
    /// Dispose.
    /// </summary>
    readonly Backend backend_ = Backend.Start(0, Backend.DefaultDataFolder);
    Character hero_;

    public void Dispose()
    {
        StopGame();
        backend_.Stop();
    }

    PlayerInventory Server => backend_.State.InventoryOf(hero_);

    string ServerSlot(string code)
    {
        // The backend updates this inventory from its own threads, so it is read under the
        // backend's lock.
        lock (backend_.State)
        {
            SlotModel slot = SlotLogic.GetSlotByCode(Server.Slots.slots, code);
            return slot.IsEmpty ? "-" : slot.artikul + "x" + slot.count;
        }
    }

    void Enter()
    {
        User user = backend_.State.AddUser("hero@mail.local", "secret1", false);
        Session session = backend_.State.OpenSession(user);
        hero_ = backend_.State.AddCharacter(user, backend_.State.Realms[0], "Hero");
        // Launches the game with a saved session for this user, character and realm, in a new run
        // folder.
        Launch(backend_, Path.Combine(Path.GetTempPath(), "inventory-island", Guid.NewGuid().ToString("N")), Saved(user, session.sid, backend_.State.Realms[0].id, hero_.persId));
        // The island counts as reached only once the state is PrivateIsland, the panel is visible
        // and the splash screen is hidden.
        Assert.True(Pump(() => Get<GameState>()?.type == GameStateType.PrivateIsland && Visible<PlayerPanelHierarchy>() != null
            && !Get<LoadingScreenManager>().SplashScreen.gameObject.activeSelf), "island not reached");
    }

    [Fact]
    public void Island_PanelToBackpack_CraftPlanks_DropToLoot_PickedUp_TheServerKeepsEachStep()
    {
        Enter();
        var panel = Visible<PlayerPanelHierarchy>().Table.GetComponentsInChildren<PlayerPanelUISlot>();
        Host.PressKey(KeyCode.E);
        Pump(() => Visible<InventoryWindowHierarchy>() != null, 1000);
        // Moves p0's 16 logs from the quickbar into b1.
        Drag(panel[0], Visible<BackpackSubwindowHierarchy>().ContentsTable.GetComponentsInChildren<BackpackUISlot>()[1]);
        Visible<InventoryWindowHierarchy>().craftButton.SendMessage("OnClick");
        var page = Visible<CraftSubwindowHierarchy>();
        var bag = page.BackpackContentsTable.GetComponentsInChildren<BackpackUISlot>();
        // All 16 logs go into the first craft cell, so the result is 16 × 4 = 64 planks, which the
        // next drag puts in b2.
        Drag(bag[1], page.CraftContentsTable.GetComponentsInChildren<CraftUISlot>()[0]);
        Drag(page.CraftResultSlot, bag[2]);
        Assert.True(Pump(() => ServerSlot("b2") == "5x64", 5000), "the craft did not reach the server: " + ServerSlot("b2"));
        // Crafting used up the logs, so both the old quickbar slot and b1 are empty on the server.
        Assert.Equal(new[] { "-", "-" }, new[] { ServerSlot("p0"), ServerSlot("b1") });

        // Dropping the coal from b0 empties that slot and creates one loot item on the server.
        Drag(bag[0], bag[0].GetComponentInParent<BasicWindowHierarchy>().dropSurface);
        Assert.True(Pump(() => ServerSlot("b0") == "-" && Server.Loot.lootItems.Count == 1, 5000), "the drop did not reach the server");
        PlayerLootItem loot = Server.Loot.lootItems.Values.Single();
        // Dropped 3 ahead, it falls onto the bedrock block at (64, 65, 67).
        Assert.True(Pump(() => Math.Abs(loot.position.y - 66.5f) < 0.01f, 5000), "the loot did not land: " + loot.position);
        // Closes the inventory, then places the player on the loot so that it is picked up.
        Host.PressKey(KeyCode.E);
        Get<PlayerManager>().PlayerController.Place(new Vector3(loot.position.x, 66, loot.position.z), Vector3.zero);
        Assert.True(Pump(() => Server.Loot.lootItems.Count == 0, 5000), "the loot was not taken");
        // The coal goes back into p0, the first free quickbar slot, on both the server and the
        // client.
        Assert.Equal("13x8", ServerSlot("p0"));
        Assert.Equal(13, Get<SlotManager>().slots['p'][0].artikul);
    }
}
