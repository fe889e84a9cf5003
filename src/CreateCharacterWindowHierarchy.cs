/*
 * Inspector references for character creation: message and help labels, text input, submit button
 * and a skin toggle.
 */
using UnityEngine;

public class CreateCharacterWindowHierarchy : MonoBehaviour
{
    public UILabel message;

    public UILabel help;

    public UIInput input;

    public UIButton submit;
    public UILabel submitText;

    public UIToggle skinCell;
}
