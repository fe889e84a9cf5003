using System;
using System.Collections.Generic;
using TelnoFen.MagicCraft.Logic;
using TelnoFen.MagicCraft.Models;

namespace TelnoFen.MagicCraft.Managers
{
    /// <summary>
    /// One craft grid, the backpack's or a building's: its cells, the result slot and whether the
    /// cells match a recipe. A recipe matches when the occupied cells have its shape (anywhere in
    /// the grid) with at least its counts; the result shows as many crafts as the cells allow.
    /// Recipes without buildings are made anywhere, the others only at their buildings.
    /// </summary>
    public class CraftMediator
    {
        public readonly string buildingRef;
        public readonly int buildingId;
        public readonly int sideSize;
        public readonly int craftSlotsCount;
        public readonly CraftSlotModel[][] craftSlots;
        public readonly SlotModel resultCraftSlot = new SlotModel { name = "r" };
        public CraftState craftState = CraftState.Initial;

        private readonly CraftManager manager_;
        private RecipeModel recipe_;
        private int crafts_;
        private readonly List<KeyValuePair<CraftSlotModel, int>> ingredients_ = new List<KeyValuePair<CraftSlotModel, int>>();

        public CraftMediator(CraftManager manager, string buildingRef, int buildingId, int size)
        {
            manager_ = manager;
            this.buildingRef = buildingRef;
            this.buildingId = buildingId;
            craftSlotsCount = size;
            sideSize = (int)Math.Sqrt(size);
            craftSlots = new CraftSlotModel[sideSize][];
            for (int y = 0; y < sideSize; y++)
            {
                craftSlots[y] = new CraftSlotModel[sideSize];
                for (int x = 0; x < sideSize; x++)
                {
                    int index = y * sideSize + x;
                    craftSlots[y][x] = new CraftSlotModel { name = "c" + index, index = index, x = x, y = y, buildingRef = buildingRef };
                }
            }
        }

        public void CheckForRecipe()
        {
            recipe_ = null;
            crafts_ = 0;
            foreach (var recipe in manager_.recipies.Values)
            {
                if ((recipe.recipeBuildings.Count == 0 || recipe.recipeBuildings.Contains(buildingId)) && Match(recipe))
                {
                    recipe_ = recipe;
                    break;
                }
            }
            craftState = recipe_ != null ? CraftState.CanCraft : CraftState.Initial;
            resultCraftSlot.artikul = recipe_ != null ? (ushort)recipe_.artikulResultId : (ushort)0;
            resultCraftSlot.count = recipe_ != null ? ResultCount * crafts_ : 0;
            manager_.ReportResultChanged();
        }

        private int ResultCount
        {
            get { return Math.Max(1, recipe_.resultCount); }
        }

        /// <summary>
        /// Lines the recipe's top-left item up with the grid's top-left occupied cell; fills
        /// ingredients_ and crafts_ on a match.
        /// </summary>
        private bool Match(RecipeModel recipe)
        {
            int gridX = int.MaxValue, gridY = int.MaxValue, occupied = 0;
            int itemX = int.MaxValue, itemY = int.MaxValue;
            foreach (var row in craftSlots)
            {
                foreach (var cell in row)
                {
                    if (!cell.IsEmpty)
                    {
                        occupied++;
                        gridX = Math.Min(gridX, cell.x);
                        gridY = Math.Min(gridY, cell.y);
                    }
                }
            }
            foreach (var item in recipe.recipeItems)
            {
                itemX = Math.Min(itemX, item.x);
                itemY = Math.Min(itemY, item.y);
            }
            if (occupied == 0 || occupied != recipe.recipeItems.Count)
            {
                return false;
            }
            ingredients_.Clear();
            crafts_ = int.MaxValue;
            foreach (var item in recipe.recipeItems)
            {
                int x = gridX + item.x - itemX, y = gridY + item.y - itemY;
                int need = Math.Max(1, item.artikulCount);
                if (x >= sideSize || y >= sideSize || craftSlots[y][x].IsEmpty
                    || craftSlots[y][x].artikul != item.artikulId || craftSlots[y][x].count < need)
                {
                    return false;
                }
                crafts_ = Math.Min(crafts_, craftSlots[y][x].count / need);
                ingredients_.Add(new KeyValuePair<CraftSlotModel, int>(craftSlots[y][x], need));
            }
            return true;
        }

        /// <summary>
        /// Crafts as many times as the grid allows and slot to can hold, into slot to (empty or of
        /// the result's artikul; not a craft cell), uses up the ingredients and reports it.
        /// </summary>
        public void TakeCraftResult(SlotModel to)
        {
            if (craftState != CraftState.CanCraft || to == null || to is CraftSlotModel || to == resultCraftSlot
                || !to.IsEmpty && to.artikul != resultCraftSlot.artikul)
            {
                return;
            }
            int held = to.IsEmpty ? 0 : to.count;
            int crafts = Math.Min(crafts_, (SlotLogic.GetStackSize(resultCraftSlot.artikul) - held) / ResultCount);
            if (crafts <= 0)
            {
                return;
            }
            foreach (var ingredient in ingredients_)
            {
                SlotLogic.TryRemoveFromSlot(ingredient.Key, ingredient.Key.artikul, ingredient.Value * crafts);
            }
            var args = new CraftGetResultArgs
            {
                RecipeId = recipe_.id,
                BuildingRef = buildingRef,
                ArticulId = resultCraftSlot.artikul,
                Count = ResultCount * crafts,
                CraftCount = crafts,
                SlotId = to.name,
            };
            to.artikul = args.ArticulId;
            to.count = held + args.Count;
            CheckForRecipe();
            manager_.ReportResultTaken(args);
        }

        /// <summary>
        /// Empties every cell, reporting its items as dropped from this grid.
        /// </summary>
        public void DropConsumables()
        {
            foreach (var row in craftSlots)
            {
                foreach (var cell in row)
                {
                    if (!cell.IsEmpty)
                    {
                        var args = new DropItemToLootArgs { ArticulId = cell.artikul, Count = cell.count, FromRef = buildingRef, IsDropFromPlayer = true, IsDropFromCraft = true };
                        cell.artikul = 0;
                        cell.count = 0;
                        manager_.ReportDrop(args);
                    }
                }
            }
            CheckForRecipe();
        }
    }
}
