// Stand-in for NGUI's controls (buttons, event trigger, input, toggle, progress bar, slider): click, change and submit events through EventDelegate lists.
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : UIWidgetContainer { }

// The button's sprite sits on its own object; its text is the child "Label".
[RequireComponent(typeof(UISprite))]
public class UIButton : UIButtonColor
{
    public List<EventDelegate> onClick = new List<EventDelegate>();
    bool isEnabled_ = true;

    public bool isEnabled { get { return enabled && isEnabled_; } set { isEnabled_ = value; } }

    protected void Awake() { Companion<UILabel>(this, "Label"); }

    // The OnClick message: the handlers run only while the button is active and enabled.
    protected void OnClick()
    {
        if (isEnabled && gameObject.activeInHierarchy) EventDelegate.Execute(onClick);
    }
}

public class UIEventTrigger : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();

    protected void OnClick()
    {
        if (enabled && gameObject.activeInHierarchy) EventDelegate.Execute(onClick);
    }
}

// A text field; the typed text shows in its label (else a new child "Label"). Submit is what Enter does.
public class UIInput : MonoBehaviour
{
    public static UIInput selection;

    public UILabel label;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    string value_ = "";

    public string value
    {
        get { return value_; }
        set
        {
            if (value == null) value = "";
            if (value == value_) return;
            value_ = value;
            if (label != null) label.text = value;
            EventDelegate.Execute(onChange);
        }
    }

    public bool isSelected
    {
        get { return selection == this; }
        set { if (value) selection = this; else if (selection == this) selection = null; }
    }

    protected void Awake() { if (label == null) label = UIWidgetContainer.Companion<UILabel>(this, "Label"); }

    public void Submit()
    {
        if (enabled && gameObject.activeInHierarchy) EventDelegate.Execute(onSubmit);
    }
}

// A check box, or a radio button when group is not 0; the child "Checkmark" shows the value.
public class UIToggle : UIWidgetContainer
{
    static readonly List<UIToggle> active_ = new List<UIToggle>();

    public int group;
    UIWidget checkmark_;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    bool value_;

    public bool value
    {
        get { return value_; }
        set
        {
            if (value == value_) return;
            value_ = value;
            if (value && group != 0)
                foreach (UIToggle t in active_.ToArray())
                    if (t != this && t.group == group) t.value = false;
            if (checkmark_ != null) checkmark_.alpha = value ? 1f : 0f;
            EventDelegate.Execute(onChange);
        }
    }

    protected void Awake()
    {
        if (checkmark_ == null) checkmark_ = Companion<UISprite>(this, "Checkmark");
        checkmark_.alpha = value_ ? 1f : 0f;
    }

    protected void OnEnable() { active_.Add(this); }
    protected void OnDisable() { active_.Remove(this); }

    // A click flips a check box and switches a radio button on.
    protected void OnClick()
    {
        if (enabled && gameObject.activeInHierarchy) value = group == 0 ? !value_ : true;
    }
}

public class UIProgressBar : UIWidgetContainer
{
    public List<EventDelegate> onChange = new List<EventDelegate>();
    float value_ = 1f;

    // 0..1; a change runs onChange at once.
    public float value
    {
        get { return value_; }
        set
        {
            float v = value < 0f ? 0f : value > 1f ? 1f : value;
            if (v == value_) return;
            value_ = v;
            EventDelegate.Execute(onChange);
        }
    }
}

[RequireComponent(typeof(UISprite))]
public class UISlider : UIProgressBar { }
