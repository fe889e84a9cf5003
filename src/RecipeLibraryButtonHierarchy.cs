/*
 * One recipe entry in the library list: result name and icon, its button, and the RecipeModel it
 * shows.
 */
using UnityEngine;

using TelnoFen.MagicCraft.Models;
using TelnoFen.MagicCraft.Managers;

public class RecipeLibraryButtonHierarchy : ScrollButtonBaseHierarchy
{
    #region Public fields
    public UILabel resultName;
    public UISprite resultImage;
    public UIButton button;

    public RecipeModel recipeModel;
    #endregion Public fields
    #region MonoBehaviour
    #endregion MonoBehaviour
}
