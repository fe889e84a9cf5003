/*
 * Inspector references for the recipe library window: recipe and consumables tables, plus
 * description, title and required labels.
 */
using UnityEngine;

using TelnoFen.MagicCraft.Managers;

public class RecipeLibraryHierarchy : MonoBehaviour 
{
	#region Public fields
    public UITable recipiesTable;
    public UITable recipeConsumablesTable;

    public UILabel descriptionLabel;

    public UILabel windowTitleLabel;
    public UILabel requiredLabel;
	#endregion Public fields
}
