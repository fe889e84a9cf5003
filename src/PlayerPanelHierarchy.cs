/*
 * References for the quick-access panel: its widget, slot table, description label and alpha
 * tween.
 */
using UnityEngine;

public class PlayerPanelHierarchy : MonoBehaviour 
{
	#region Exported members
    public UIWidget PlayerPanel;
    public UITable Table;

    public UILabel DescriptionLabel;
    public TweenAlpha DescriptionTween;
	#endregion Exported members
}
