using System;
using System.Collections.Generic;
using TelnoFen.MagicCraft.Managers;
using TelnoFen.MagicCraft.Models;

namespace TelnoFen.MagicCraft.Infrastructure
{
    /// <summary>
    /// The buildings on the player's island, by reference. Opening a building where recipes are
    /// made selects its craft grid and asks for the craft window; any other building (a chest)
    /// asks for the storage window.
    /// </summary>
    public class BuildingsManager : Singleton
    {
        public Dictionary<string, BuildingModel> buildings = new Dictionary<string, BuildingModel>();

        public event EventHandler OpenCraftWindow;
        public event EventHandler OpenStorageWindow;

        public void AddBuilding(string buildingRef, int buildingId, int x, int y, int z)
        {
            buildings[buildingRef] = new BuildingModel(buildingRef, buildingId, x, y, z);
        }

        public void RemoveBuilding(string buildingRef, int buildingId)
        {
            buildings.Remove(buildingRef);
            Sync();
        }

        /// <summary>
        /// Forgets the craft grids of buildings that are gone.
        /// </summary>
        public void Sync()
        {
            CraftManager craftManager;
            if (SingletonManager.TryGet(out craftManager))
                craftManager.KeepBuildingMediators(buildings.Keys);
        }

        public void OpenBuilding(string buildingRef)
        {
            BuildingModel building;
            CraftManager craftManager;
            if (!buildings.TryGetValue(buildingRef, out building) || !SingletonManager.TryGet(out craftManager))
            {
                Log.Warning("BuildingsManager: no building {0}", buildingRef);
                return;
            }
            foreach (var recipe in craftManager.recipies.Values)
            {
                if (recipe.recipeBuildings.Contains(building.BuildingId))
                {
                    craftManager.SelectMediator(buildingRef);
                    if (OpenCraftWindow != null)
                        OpenCraftWindow(this, EventArgs.Empty);
                    return;
                }
            }
            if (OpenStorageWindow != null)
                OpenStorageWindow(this, EventArgs.Empty);
        }
    }
}
