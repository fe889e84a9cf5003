/*
 * Inspector references for island selection: the island table with its scroll view, a description,
 * and name, player count, health and time-left labels.
 */
using UnityEngine;

public class SelectIslandWindowHierarchy : MonoBehaviour 
{
	#region Exported members
    public UITable IslandsTable;
    public UIScrollView IslandsScrollView;
    public UILabel Description;

    [Space(10)]
    public UILabel LabelName;
    public UILabel LabelPlayersCount;
    public UILabel LabelIslandHealth;
    public UILabel LabelTimeLeft;
	#endregion Exported members
}
