/*
 * Inspector references for the craft subwindow. CraftController reads CraftContentsTable,
 * CraftResultSlot and DescriptionLabel from it.
 */
using UnityEngine;

public class CraftSubwindowHierarchy : MonoBehaviour
{
    #region Public fields
    public UITable BackpackContentsTable;
    /// <summary>
    /// Its column count is set at runtime from the grid's side length.
    /// </summary>
    public UITable CraftContentsTable;

    public UIButton StartCraftButton;
    public CraftResultUISlot CraftResultSlot;
    public UILabel Timer;
    public UILabel DescriptionLabel;

    public UIButton RecipeLibraryButton;

    public UILabel CraftTitle;
    public UILabel BackpackTitle;
    #endregion Public fields
    #region MonoBehaviour
    #endregion MonoBehaviour
}
