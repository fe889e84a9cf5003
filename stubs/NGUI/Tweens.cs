// Stand-in for NGUI's tweens (UITweener, TweenAlpha, TweenScale): from -> to over duration seconds of unscaled time, sampled each frame in Update.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f;
    float factor_;
    float start_;
    bool playing_;

    public void ResetToBeginning()
    {
        playing_ = false;
        factor_ = 0f;
        OnUpdate(0f);
    }

    public void PlayForward()
    {
        enabled = true;
        playing_ = true;
        start_ = Time.unscaledTime - factor_ * duration;
    }

    protected void Update()
    {
        if (!playing_) return;
        factor_ = duration > 0f ? Mathf.Min(1f, (Time.unscaledTime - start_) / duration) : 1f;
        OnUpdate(factor_);
        // Finishing only stops sampling here, while NGUI's tweener disables itself and runs its
        // onFinished handlers.
        if (factor_ >= 1f) playing_ = false;
    }

    protected abstract void OnUpdate(float factor);
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    protected override void OnUpdate(float factor)
    {
        UIRect rect = GetComponent<UIRect>();
        if (rect != null) rect.alpha = Mathf.Lerp(from, to, factor);
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float factor)
    {
        transform.localScale = from + (to - from) * factor;
    }
}
