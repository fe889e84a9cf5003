/*
 * Inspector references for the storage window: backpack and storage slot tables, the description
 * label and both title labels.
 */
using UnityEngine;

public class StorageWindowHierarchy : MonoBehaviour
{
    #region Public fields
	
	public UITable BackpackContentsTable;
    public UITable StorageContentsTable;

    public UILabel DescriptionLabel;
    
    public UILabel BackpackTitle;
    public UILabel StorageTitle;
	#endregion Public fields
	#region MonoBehaviour
	#endregion MonoBehaviour
}
