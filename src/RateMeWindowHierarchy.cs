/*
 * Drives a rating prompt. Picking a star count lights the star sprites up to that index. After an
 * animation, a rating below 4 slides the star line up and fades in a comment form, while a rating
 * of 4 or more runs the SendExternal callbacks. Start sets the initial layout, disables the send
 * button and loads localized text. Update then animates each frame on unscaled time until the
 * longest curve ends. UpdateStars starts the transition, and ActionUpdateButtonEnable ties the
 * send button to whether a comment was typed.
 */
using UnityEngine;
using System.Collections.Generic;

public class RateMeWindowHierarchy : MonoBehaviour
{
    #region Public variables

    public UILabel RatePrompt;
    public UILabel RateBonus;
    public UISprite[] Sprites;

    /// <summary>
    /// This is the fraction of the remaining distance covered by each Lerp per frame. With 0.1, an
    /// alpha of 0 heading to 1 becomes 0.1, then 0.19, then 0.271.
    /// </summary>
    public float ColorCoef = 0.1f;
    [Space(10)]
    public float StartHeight = 60;
    public float EndHeight = 125;
    [Space(10)]
    public AnimationCurve fadeInCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(.6f, 1f));
    public AnimationCurve slideUpCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(.6f, 1f));

    /// <summary>
    /// One flag per star sprite: true fades that sprite toward alpha 1, false toward 0.
    /// </summary>
    bool[] targetAlpha_;
    
    public UIWidget PromptGroup;
    public UIWidget StarLine;
    public UIWidget MessageForm;
    public UILabel MessagePrompt;
    public UILabel MessageHolder;
    public UILabel SubmitLabel;
    public UILabel RefuseLabel;
    [Space(10)]
    public UIInput MessageInput;
    public UIButton ButtonSend;
    public UIButton ButtonRefuse;
    public UIButton[] Stars;

    /// <summary>
    /// These callbacks run once a rating of 4 or more has finished animating.
    /// </summary>
    public List<EventDelegate> SendExternal;

    bool animate_ = true;
    float endTime_;

    bool translate_;
    float startTranslation_;

    int rate;

    #endregion Public variables

    #region Functions

    public string rate_text { get { return MessageInput.value; } }

    public void ActionUpdateButtonEnable()
    {
        ButtonSend.isEnabled = !string.IsNullOrEmpty(this.rate_text);
    }

    private void Localize()
    {
        RatePrompt.text = Localisations.Get("UI_RateWindow_RatePrompt");
        MessagePrompt.text = Localisations.Get("UI_RateWindow_CommentPrompt");
        MessageHolder.text = Localisations.Get("UI_RateWindow_CommentHolder");
        SubmitLabel.text = Localisations.Get("UI_RateWindow_Submit");
        RefuseLabel.text = Localisations.Get("UI_RateWindow_Refuse");
        RateBonus.text = Localisations.Get("UI_RateWindow_Bonus");
    }

    void Start()
    {
        // Every curve needs at least one key. With the default curves, the animation ends after
        // 0.6 seconds.
        endTime_ = Mathf.Max(
                        fadeInCurve.keys[fadeInCurve.keys.Length - 1].time,
                        slideUpCurve.keys[slideUpCurve.keys.Length - 1].time);

        targetAlpha_ = new bool[Sprites.Length];
        
        for (int index = 0; index < targetAlpha_.Length; index++)
        {
            targetAlpha_[index] = false;
        }

        ButtonSend.isEnabled = false;
        StarLine.transform.localPosition = new Vector3(0, StartHeight, 0);
        MessageForm.alpha = 0f;

        Localize();
    }
    
    void Update()
    {
        if (animate_)
        {
            if (translate_)
            {
                // Unscaled time keeps the animation running even when Time.timeScale is 0.
                float animateTime = Time.unscaledTime - startTranslation_;
                if (rate < 3)
                {
                    PromptGroup.alpha = Mathf.Lerp(PromptGroup.alpha, 0, ColorCoef);
                    // The star line moves by curve value times the height span. A curve value of
                    // 0.5 with the defaults gives 0.5 * 65 + 60 = 92.5.
                    StarLine.transform.localPosition = new Vector3(0, slideUpCurve.Evaluate(animateTime) * (EndHeight - StartHeight) + StartHeight, 0);
                    MessageForm.alpha = fadeInCurve.Evaluate(animateTime);
                    // Once the curves end, the final values are written exactly, because Lerp
                    // never quite reaches 0. Focus then moves to the comment input.
                    if (animateTime > endTime_)
                    {
                        animate_ = false;
                        MessageInput.isSelected = true;
                        StarLine.transform.localPosition = new Vector3(0, EndHeight, 0);
                        PromptGroup.alpha = 0;
                    }
                }
                else
                {
                    if (animateTime > endTime_)
                    {
                        animate_ = false;
                        PromptGroup.alpha = 0;
                        EventDelegate.Execute(SendExternal);
                    }
                }
            }

            Color tempColor;
            UISprite sprite;
            // Star fading runs only while animate_ is true.
            for (int index = 0; index < Sprites.Length; index++)
            {
                sprite = Sprites[index];
                tempColor = sprite.color;
                tempColor.a = Mathf.Lerp(tempColor.a, targetAlpha_[index] ? 1 : 0, ColorCoef);
                sprite.color = tempColor;
            }
        }
    }

    public void UpdateStars(int val)
    {
        rate = val;
        for (int index = 0; index < targetAlpha_.Length; index++)
        {
            // A value of 2 lights sprites 0, 1 and 2 and dims the rest.
            targetAlpha_[index] = (val >= index);
        }
        startTranslation_ = Time.unscaledTime;
        translate_ = true;
    }

    #endregion Functions
}
