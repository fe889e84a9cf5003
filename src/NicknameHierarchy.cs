/*
 * A nickname label and the NGUI follow-target component that keeps it over its target.
 */
using UnityEngine;

public class NicknameHierarchy : MonoBehaviour 
{
	#region Public fields
    public UIFollowTarget followTarget;
    public UILabel label;
	#endregion Public fields
	#region MonoBehaviour
	#endregion MonoBehaviour
}
