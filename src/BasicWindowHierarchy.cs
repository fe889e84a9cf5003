/*
 * Inspector-assigned parts shared by windows: panel, container, close button, background, a drop
 * surface that sends dropped items to loot, and a content envelope.
 */
using UnityEngine;

public class BasicWindowHierarchy : MonoBehaviour
{
    #region Public fields
    public UIPanel panel;
    public UIWidget container;
    public UIWidget closeButtonWidget;
    public UIEventTrigger closeButton;
    public UISprite backbround;
    public MagicCraft.GUI.DropSurfaceUI dropSurface;
    public EnvelopContent envelopContent;
    #endregion Public fields
    #region MonoBehaviour
    #endregion MonoBehaviour
}
