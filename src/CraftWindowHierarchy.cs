/*
 * An empty marker component for the craft window. It holds no references.
 */
using UnityEngine;

public class CraftWindowHierarchy : MonoBehaviour
{
    #region Public fields
    #endregion Public fields
    #region MonoBehaviour
    #endregion MonoBehaviour
}
