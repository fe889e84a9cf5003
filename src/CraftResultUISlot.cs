/// <summary>
/// The result of a craft grid: it can be dragged onto a slot only when a recipe matches
/// (IsMovable), which crafts it there; nothing can be put into it.
/// </summary>
public class CraftResultUISlot : InventoryUISlot
{
    private void Awake()
    {
        IsMovable = false;
    }

    protected override void PutFrom(InventoryUISlot source)
    {
    }
}
