/*
 * Splash screen references: a widget plus description and loading labels.
 */
using UnityEngine;

public class SplashScreenHierarchy : MonoBehaviour
{
    #region Exported members
    public UIWidget widget;
    public UILabel description;
    public UILabel loadingLabel;

    #endregion Exported members
}
