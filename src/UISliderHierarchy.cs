/*
 * Slider control references: the slider, its description label, and plus and minus buttons.
 */
using UnityEngine;

public class UISliderHierarchy : MonoBehaviour 
{
	#region Public fields
    public UISlider slider;
    public UILabel descriptionLabel;
    public UIButton plusButton;
    public UIButton minusButton;
	#endregion Public fields
	#region MonoBehaviour
	#endregion MonoBehaviour
}
