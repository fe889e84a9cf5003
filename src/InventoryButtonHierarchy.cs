/*
 * References for an inventory button and the label that shows its bound key.
 */
using UnityEngine;

public class InventoryButtonHierarchy : MonoBehaviour 
{
	#region Public fields
    public UIButton button;
    public UILabel bindKeyLabel;
	#endregion Public fields
	#region MonoBehaviour
	#endregion MonoBehaviour
}
