/// <summary>
/// A cell of a craft grid; putting items in or taking them out checks the grid for a recipe.
/// </summary>
public class CraftUISlot : InventoryUISlot
{
    protected override bool IsCraftCell
    {
        get { return true; }
    }
}
