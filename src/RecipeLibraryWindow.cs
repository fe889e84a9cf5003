/*
 * Builds a recipe browser once, at construction: a square grid of ingredient slots sized from the
 * workbench craft size, and a sorted list of buttons for recipes flagged visibleAtOnce whose
 * result artikul exists in content. Clicking a button passes its recipe to SetSelectedRecipe,
 * which resets every grid slot and fills those whose coordinates match the recipe's items, and
 * shows the first required building. That method also gives each slot a reference back to the
 * window, through which UpdateSelectedItemDescription writes the description label.
 */
using System.Collections.Generic;
using UnityEngine;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Models;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Managers;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.Infrastructure;
using DG.Tweening;
using System;
using TelnoFen.MagicCraft.Logic;

public class RecipeLibraryWindow : GameWindow
{
    private CraftManager craftManager_;
    protected NGUIManager nguiManager_;
    protected PrefabsManager prefabsManager_;

    private RecipeLibraryHierarchy windowHierarchy_;

    public List<RecipeLibraryButtonHierarchy> recipeButtons = new List<RecipeLibraryButtonHierarchy>();

    public List<RecipeLibraryUISlot> recipeSlots = new List<RecipeLibraryUISlot>();

    public RecipeLibraryWindow() : base(true, true)
    {
        SingletonManager.Get(out craftManager_);
        SingletonManager.Get(out nguiManager_);
        SingletonManager.Get(out prefabsManager_);
        windowHierarchy_ = prefabsManager_.InstantiateNGUIIn<RecipeLibraryHierarchy>(PrefabNamesNGUI.UIRecipeLibraryWindow, nguiManager_.UiRoot.gameObject);
        SetContent(windowHierarchy_.transform, false);


        // The side is the truncated square root, so a size of 9 gives a 3x3 grid and a non-square
        // size such as 10 also gives 3x3, with no slot for items at x or y equal to 3.
        var workBenchSize = ContentMap.ClientSettings.workbenchCraftSize;
        var sideSize = (int)System.Math.Sqrt(workBenchSize);
        // Slots are created row by row (y outer, x inner), so the table lays them out in the same
        // order the coordinates describe.
        for (int y = 0; y < sideSize; y++)
        {
            for (int x = 0; x < sideSize; x++)
            {
                var slot = prefabsManager_.InstantiateNGUIIn<RecipeLibraryUISlot>(PrefabNamesNGUI.UIRecipeLibrarySlot, windowHierarchy_.recipeConsumablesTable.gameObject);
                slot.x = x;
                slot.y = y;
                recipeSlots.Add(slot);
            }
        }

        var recipies = new List<RecipeModel>();

        foreach(var recipe in craftManager_.recipies)
        {
            if(recipe.Value.visibleAtOnce)
            {
                recipies.Add(recipe.Value);
            }
        }

        // Orders by groupSortValue, then by sortValue inside a group: group 1 / sort 5 comes
        // before group 2 / sort 0. List.Sort is unstable, so recipes equal on both keys have no
        // fixed order.
        recipies.Sort((a, b) =>
        {
            var comparison = a.groupSortValue.CompareTo(b.groupSortValue);
            if(comparison != 0)
            {
                return comparison;
            }

            return a.sortValue.CompareTo(b.sortValue);
        }
            );
        foreach (var recipe in recipies)
        {
            ArtikulsEntries artikul;
            // Recipes whose result artikul is missing from ContentMap.Artikuls get no button and
            // cannot be selected.
            if (!ContentMap.Artikuls.TryGetValue(recipe.artikulResultId, out artikul))
            {
                continue;
            }
            var recipeButton = prefabsManager_.InstantiateNGUIIn<RecipeLibraryButtonHierarchy>(PrefabNamesNGUI.UIRecipeLibraryButton, windowHierarchy_.recipiesTable.gameObject);

            recipeButton.resultName.text = artikul.title;
            nguiManager_.SetIconSprite(recipeButton.resultImage, artikul.id.ToString());

            recipeButton.recipeModel = recipe;

            // recipeButton is declared inside the loop, so each closure captures its own button
            // and reads its recipeModel at click time.
            EventDelegate.Set(recipeButton.button.onClick, new EventDelegate.Callback(() =>
            {
                SetSelectedRecipe(recipeButton.recipeModel);
            }));

            recipeButtons.Add(recipeButton);
        }

        // Both tables are laid out only after all their children exist.
        windowHierarchy_.recipeConsumablesTable.Reposition();
        windowHierarchy_.recipiesTable.Reposition();

        windowHierarchy_.windowTitleLabel.text = Localisations.Get("UI_RecipeLibrary_Title");

    }

    private void SetSelectedRecipe(RecipeModel recipeModel)
    {
        // Cleared first so the label stays empty when the recipe has no building or the building
        // lookup fails.
        windowHierarchy_.requiredLabel.text = string.Empty;

        RecipeLibraryUISlot.ClearCurrentSelection();

        // Only the first listed building is shown, even when a recipe lists several.
        if(recipeModel.recipeBuildings.Count > 0)
        {
            var building = recipeModel.recipeBuildings[0];
            BuildingsEntries buildingInfo;
            if (ContentMap.Buildings.TryGetValue(building,out buildingInfo))
            {
                windowHierarchy_.requiredLabel.text = $"{Localisations.Get("UI_Required")}: {buildingInfo.title}";
            }
        }

        // Every slot is reset to the empty look and artikulId 0 before matching, so items from the
        // previously selected recipe never remain.
        foreach (var slot in recipeSlots)
        {
            // The back-reference is set here, so slots have no window until the first recipe is
            // selected.
            slot.recipeLibraryWindow = this;
            slot.label.text = string.Empty;
            slot.emptySprite.enabled = true;
            slot.icon.enabled = false;
            slot.artikulId = 0;

            foreach (var item in recipeModel.recipeItems)
            {
                // The first item at a slot's coordinates wins because of the break; later items at
                // the same cell are ignored.
                if(item.x == slot.x && item.y == slot.y)
                {
                    slot.emptySprite.enabled = false;
                    slot.icon.enabled = true;
                    // A count of 1 shows no number and a count of 3 shows "3".
                    slot.label.text = item.artikulCount > 1 ? item.artikulCount.ToString() : string.Empty;
                    slot.artikulId = (ushort)item.artikulId;
                    nguiManager_.SetIconSprite(slot.icon, item.artikulId.ToString());
                    break;
                }
            }
        }
    }

    public void UpdateSelectedItemDescription(ushort artikul)
    {
        SlotLogic.UpdateDescriptionLabel(artikul, windowHierarchy_.descriptionLabel);
    }
}
