namespace TelnoFen.MagicCraft.Models
{
    /// <summary>
    /// One cell of a craft grid: x is the column and y the row, and index runs row by row
    /// (y * side + x). buildingRef names the building whose grid it is, null for the backpack grid.
    /// </summary>
    public class CraftSlotModel : SlotModel
    {
        public int x;
        public int y;
        public string buildingRef;
    }
}
