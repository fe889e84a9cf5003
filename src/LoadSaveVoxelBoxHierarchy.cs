/*
 * Inspector references for the voxel box load and save panels. The Space attributes only add gaps
 * in the inspector layout.
 */
using UnityEngine;

public class LoadSaveVoxelBoxHierarchy : MonoBehaviour 
{
	#region Exported members
    public UIWidget LoadWidget;
    public UIWidget SaveWidget;

    [Space(10)]
    public UIInput SaveName;
    public UIButton SaveButton;

    [Space(10)]
    public UIScrollView LoadScrollView;
    public UITable LoadTable;

    [Space(10)]
    public GameObject LoadItemPrefab;
	#endregion Exported members
}
