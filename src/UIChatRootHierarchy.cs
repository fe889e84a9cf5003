/*
 * References for the chat UI: the button and box widgets, the message scroll view and table, the
 * channel, send, show and hide buttons with labels, the input field, the message prefab and a
 * popup box. Unity calls Update every frame, which lets other code run per-frame logic through
 * personalUpdate without a MonoBehaviour of its own.
 */
using UnityEngine;

public class UIChatRootHierarchy : MonoBehaviour
{
    #region Variables

    public UIWidget ChatButtonWidget;

    [Space(10)]
    public UIWidget ChatBoxWidget;
    public UIScrollView ScrollView;
    public UITable MessagesTable;

    [Space(10)]
    public UIButton ChannelButton;
    public UILabel ChannelLabel;

    [Space(10)]
    public UIButton SendButton;
    public UILabel SendLabel;

    [Space(10)]
    public UIButton ShowButton;
    public UILabel ShowLabel;

    [Space(10)]
    public UIButton HideButton;
    public UILabel HideLabel;

    [Space(10)]
    public UIInput MessageField;
    public UILabel MessagePrompt;

    [Space(10)]
    public GameObject MessagePrefab;

    [Space(10)]
    public UIPopupMessageBox PopupMessageBox;

    #endregion Variables

    #region MonoBehaviour
    #region Methods

    public delegate void update();
    public update personalUpdate;
    /// <summary>
    /// Nothing runs while personalUpdate is null. Assigning it replaces any earlier handler, while
    /// += adds to it.
    /// </summary>
    public void Update()
    {
        if (personalUpdate != null)
            personalUpdate();
    }

    #endregion Methods
    #endregion MonoBehaviour
}
