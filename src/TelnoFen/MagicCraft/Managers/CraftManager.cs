/*
 * Builds recipe models from the content tables once data has loaded, then keeps one craft grid per
 * key, made on first use. SelectMediator makes a grid current, matches its cells against the
 * recipes and redraws the slot views. The grids call the internal Report methods, which raise this
 * class's events so that listeners need to subscribe in only one place. KeepBuildingMediators
 * prunes grids whose buildings are gone.
 */
using System;
using System.Collections.Generic;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.Infrastructure;
using TelnoFen.MagicCraft.Models;

namespace TelnoFen.MagicCraft.Managers
{
    /// <summary>
    /// The recipes and the craft grids. Each grid has its mediator, kept by key: "backpack_mediator"
    /// for the backpack's grid (ClientSettings.backpackCraftSize cells), a building's reference for
    /// its grid (workbenchCraftSize cells). SelectMediator makes one current; the craft views show
    /// the current one.
    /// </summary>
    public class CraftManager : Singleton
    {
        public const string BackpackMediator = "backpack_mediator";

        public Dictionary<int, RecipeModel> recipies = new Dictionary<int, RecipeModel>();
        public CraftMediator currentMediator;

        private readonly Dictionary<string, CraftMediator> mediators_ = new Dictionary<string, CraftMediator>();

        public event EventHandler OnResultCraftSlotChanged;
        public event EventHandler<CraftGetResultArgs> OnCraftGetResult;
        public event EventHandler<DropItemToLootArgs> OnCraftDropItem;

        public override void OnDataLoaded()
        {
            // Recipes load only while the map is empty, so a later data load keeps the models the
            // grids already match against.
            if (recipies.Count == 0)
            {
                LoadRecipes();
            }
        }

        private void LoadRecipes()
        {
            foreach (var entry in ContentMap.Recipes.Values)
            {
                RecipeGroupsEntries group;
                recipies[entry.id] = new RecipeModel
                {
                    id = entry.id,
                    artikulResultId = entry.artikul_id,
                    resultCount = entry.cnt,
                    visibleAtOnce = entry.visible_at_once != 0,
                    groupSortValue = ContentMap.RecipeGroups.TryGetValue(entry.group_id, out group) ? group.sort_val : 0f,
                    sortValue = entry.sort_val,
                };
            }
            // This loop must follow the recipe loop so that the recipes exist. An item whose
            // recipe_id names no recipe is skipped.
            RecipeModel recipe;
            foreach (var item in ContentMap.RecipeItems.Values)
            {
                if (recipies.TryGetValue(item.recipe_id, out recipe))
                    recipe.recipeItems.Add(new RecipeItemModel { x = item.x, y = item.y, artikulId = item.artikul_id, artikulCount = item.artikul_cnt });
            }
            // A recipe with no building rows stays empty here, and CraftMediator then lets it be
            // crafted in any grid.
            foreach (var building in ContentMap.RecipeBuildings.Values)
            {
                if (recipies.TryGetValue(building.recipe_id, out recipe))
                    recipe.recipeBuildings.Add(building.building_id);
            }
        }

        public void SelectMediator(string key)
        {
            CraftMediator mediator;
            if (!mediators_.TryGetValue(key, out mediator))
            {
                // The backpack grid gets a null building ref and building id 0. A building key
                // that BuildingsManager lacks also gets id 0, so only recipes without buildings
                // match there.
                bool backpack = key == BackpackMediator;
                BuildingsManager buildingsManager;
                BuildingModel building = null;
                if (!backpack && SingletonManager.TryGet(out buildingsManager))
                    buildingsManager.buildings.TryGetValue(key, out building);
                var settings = ContentMap.ClientSettings;
                // CraftMediator lays the cells out as a square of side sqrt(size): a size of 9
                // gives a 3x3 grid.
                mediator = new CraftMediator(this, backpack ? null : key, building != null ? building.BuildingId : 0,
                    backpack ? settings.backpackCraftSize : settings.workbenchCraftSize);
                mediators_[key] = mediator;
            }
            currentMediator = mediator;
            // Cells may have changed since this grid was last current, so its result slot is
            // recomputed on every selection.
            mediator.CheckForRecipe();
            UpdateSlotsView();
        }

        public void DropCraftConsumables()
        {
            if (currentMediator != null)
            {
                currentMediator.DropConsumables();
                UpdateSlotsView();
            }
        }

        /// <summary>
        /// Drops the grids of buildings not among refs, except the current one.
        /// </summary>
        public void KeepBuildingMediators(ICollection<string> refs)
        {
            // The keys are copied first, because removing entries while enumerating the dictionary
            // would throw.
            foreach (var key in new List<string>(mediators_.Keys))
            {
                // The backpack grid and the current grid are always kept, even when the current
                // key is missing from refs.
                if (key != BackpackMediator && !refs.Contains(key) && mediators_[key] != currentMediator)
                    mediators_.Remove(key);
            }
        }

        private static void UpdateSlotsView()
        {
            SlotManager slotManager;
            // Without a registered SlotManager, no view is redrawn.
            if (SingletonManager.TryGet(out slotManager))
                slotManager.UpdateSlotsView();
        }

        internal void ReportResultChanged()
        {
            if (OnResultCraftSlotChanged != null)
                OnResultCraftSlotChanged(this, EventArgs.Empty);
        }

        internal void ReportResultTaken(CraftGetResultArgs args)
        {
            if (OnCraftGetResult != null)
                OnCraftGetResult(this, args);
            // The redraw comes after the event, once TakeCraftResult has already updated the cells
            // and the target slot.
            UpdateSlotsView();
        }

        internal void ReportDrop(DropItemToLootArgs args)
        {
            if (OnCraftDropItem != null)
                OnCraftDropItem(this, args);
        }
    }
}
