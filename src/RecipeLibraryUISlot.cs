using UnityEngine;

/// <summary>
/// A cell of the recipe library's read-only grid at column x, row y, showing one ingredient; a
/// click selects it and shows the ingredient's description.
/// </summary>
public class RecipeLibraryUISlot : MonoBehaviour
{
    private static RecipeLibraryUISlot selected_;

    public int x;
    public int y;
    public RecipeLibraryWindow recipeLibraryWindow;
    public UILabel label;
    public UISprite emptySprite;
    public UISprite icon;
    public UISprite selection;
    public ushort artikulId;

    public static void ClearCurrentSelection()
    {
        if (selected_ != null)
            selected_.selection.enabled = false;
        selected_ = null;
    }

    private void Awake()
    {
        if (selection != null)
            selection.enabled = false;
    }

    private void OnClick()
    {
        if (recipeLibraryWindow == null)
        {
            return;
        }
        ClearCurrentSelection();
        selected_ = this;
        selection.enabled = true;
        recipeLibraryWindow.UpdateSelectedItemDescription(artikulId);
    }
}
