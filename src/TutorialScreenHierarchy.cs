/*
 * Tutorial screen references: a widget, the texture that displays images, next and play buttons
 * with labels, a description and the tutorial image array.
 */
using UnityEngine;

public class TutorialScreenHierarchy : MonoBehaviour
{
    #region Exported members
    public UIWidget widget;
    public UITexture texture;
    public UIButton nextButton;
    public UILabel nextButtonLabel;
    public UIButton playButton;
    public UILabel playButtonLabel;
    public UILabel description;
    public Texture[] tutorialImages;
    #endregion Exported members
}
