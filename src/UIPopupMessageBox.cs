using UnityEngine;

/// <summary>
/// The HUD's pop-up: a message in a colour that stays for showTime seconds and then fades out
/// over fadeTime. Its widget's alpha hides it, button included, while no message shows.
/// </summary>
[RequireComponent(typeof(UIWidget))]
public class UIPopupMessageBox : MonoBehaviour
{
    public UILabel label;
    public UIButton button;
    public float showTime = 3f;
    public float fadeTime = 0.5f;

    private float shownAt_ = float.MinValue;
    private UIWidget widget_;

    public void Show(string message, Color color)
    {
        label.text = message;
        label.color = color;
        shownAt_ = Time.unscaledTime;
        widget_.alpha = 1f;
    }

    private void Awake()
    {
        widget_ = GetComponent<UIWidget>();
        widget_.alpha = 0f;
    }

    private void Update()
    {
        float fading = Time.unscaledTime - shownAt_ - showTime;
        if (fading > 0f)
        {
            widget_.alpha = Mathf.Max(0f, 1f - fading / fadeTime);
        }
    }
}
