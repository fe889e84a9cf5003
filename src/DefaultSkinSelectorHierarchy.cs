/*
 * Inspector-set transforms used as positions for a default skin selector.
 */
using UnityEngine;

public class DefaultSkinSelectorHierarchy : MonoBehaviour
{
    public Transform[] positions;
}
