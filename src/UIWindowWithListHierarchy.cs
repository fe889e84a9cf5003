/*
 * References for a list window: its grid and background sprite.
 */
using UnityEngine;

public class UIWindowWithListHierarchy : MonoBehaviour 
{
	#region Public fields
    public UIGrid grid;
    public UISprite background;
	#endregion Public fields
	#region MonoBehaviour
	#endregion MonoBehaviour
}
