/*
 * Holds the single label used to show debug text.
 */
using UnityEngine;

public class DebugHierarchy : MonoBehaviour
{
    #region Public fields
    public UILabel Text;
    #endregion Public fields
    #region MonoBehaviour
    #endregion MonoBehaviour
}
