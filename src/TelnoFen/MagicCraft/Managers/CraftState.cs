/*
 * Two crafting states, Initial (0) and CanCraft (1).
 */
namespace TelnoFen.MagicCraft.Managers
{
    public enum CraftState
    {
        Initial = 0,
        CanCraft,
    }
}
