/*
 * A drop target: when NGUI drops a dragged inventory slot here, that slot's item goes to loot.
 */
namespace MagicCraft.GUI {

    public class DropSurfaceUI : UnityEngine.MonoBehaviour {

        void OnDrop(UnityEngine.GameObject go) {

            var invSlot = go.GetComponent<InventoryUISlot>();

            if (invSlot != null) {
                // Always drop current item to loot
                invSlot.DropCurrentItemToLoot();
            }
        }
    }
}
