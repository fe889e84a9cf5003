/*
 * Inspector references for the backpack subwindow: slot table, scroll view, description and title
 * labels.
 */
using UnityEngine;

public class BackpackSubwindowHierarchy : MonoBehaviour
{
    #region Public fields
    public UITable ContentsTable;
    public UIScrollView ScrollView;
    public UILabel DescriptionLabel;
    public UILabel BackpackTitle;
	#endregion Public fields
	#region MonoBehaviour
    #endregion MonoBehaviour
}
