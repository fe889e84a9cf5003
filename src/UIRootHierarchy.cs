/*
 * Root UI references: anchor containers for each screen region, a side grid, the top-center label
 * with its scale tween, and the UI camera.
 */
using UnityEngine;

public class UIRootHierarchy : MonoBehaviour
{
    #region Exported members
    public UIGrid LeftSideGrid;

    public UIWidget BottomCenterContainer;
    public UIWidget PlayerPanelContainer;

    public UIWidget InventoryButtonContainer;

    public UIWidget BottomLeftContainer;
    public UIWidget BottomRightContainer;

    public UIWidget TopLeftContainer;
    public UIWidget TopRightContainer;

    public UIWidget TopCenterContainer;
    public UILabel TopCenterLabel;
    public TweenScale TopCenterTweenScale;

    public Camera UICamera;
    #endregion Exported members

    /// <summary>
    /// These sprites sit outside the exported region but are still public, so the inspector shows
    /// and serializes them.
    /// </summary>
    public UISprite LeftController;
    public UISprite RightController;

    #region UnityEngine.MonoBehaviour
    #endregion UnityEngine.MonoBehaviour
    #region Non-public methods
    #endregion Non-public methods
}
