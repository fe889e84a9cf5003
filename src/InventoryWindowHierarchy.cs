/*
 * References for the inventory window: the backpack and craft buttons plus an array of toggles.
 */
using UnityEngine;

public class InventoryWindowHierarchy : MonoBehaviour
{
    #region Public fields
    public UIButton backpackButton;
    public UIButton craftButton;
    public UIToggle[] toggles;
    #endregion Public fields
    #region MonoBehaviour
    #endregion MonoBehaviour
}
