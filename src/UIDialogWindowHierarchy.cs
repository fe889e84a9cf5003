/*
 * Dialog window references: a message label, plus OK and cancel buttons with their labels.
 */
using UnityEngine;

public class UIDialogWindowHierarchy : MonoBehaviour 
{
	#region Public variables
	
    public UILabel message;
    
    public UILabel okButtonMessage;
    public UIButton okButton;

    public UILabel cancelButtonMessage;
    public UIButton cancelButton;
	#endregion Public variables
}
