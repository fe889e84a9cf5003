/*
 * Holds the message label of the not-available subwindow.
 */
using UnityEngine;

public class NotAvailableSubwindowHierarchy : MonoBehaviour
{
    #region Public fields
    public UILabel message;
    #endregion Public fields
    #region MonoBehaviour
    #endregion MonoBehaviour
}
