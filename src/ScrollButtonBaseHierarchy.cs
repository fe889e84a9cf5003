using UnityEngine;

/// <summary>
/// Base of the row prefabs that fill a scrolled table (recipe and island buttons).
/// </summary>
public class ScrollButtonBaseHierarchy : MonoBehaviour
{
}
