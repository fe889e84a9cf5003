/*
 * Target panel references: a name label and a go-to-island button with its label.
 */
using UnityEngine;

public class TargetHierarchy : MonoBehaviour 
{
	#region Exported members
    public UILabel nameLabel;
    public UIButton goToIslandButton;
    public UILabel goToIslandLabel;
	#endregion Exported members
}
