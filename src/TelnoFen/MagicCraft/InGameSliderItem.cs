using UnityEngine;

namespace TelnoFen.MagicCraft
{
    /// <summary>
    /// A menu slider between minValue and maxValue; the title comes already localised. The plus
    /// and minus buttons move it a tenth of its range.
    /// </summary>
    public class InGameSliderItem
    {
        private const float step = 0.1f;

        public UISliderHierarchy sliderHierarchy;
        public InGameMenuItemCode code;

        private readonly float minValue_;
        private readonly float maxValue_;

        public InGameSliderItem(string title, UISliderHierarchy sliderHierarchy, InGameMenuItemCode code, float minValue, float maxValue)
        {
            this.sliderHierarchy = sliderHierarchy;
            this.code = code;
            minValue_ = minValue;
            maxValue_ = maxValue;
            sliderHierarchy.descriptionLabel.text = title;
            EventDelegate.Set(sliderHierarchy.plusButton.onClick, () => sliderHierarchy.slider.value += step);
            EventDelegate.Set(sliderHierarchy.minusButton.onClick, () => sliderHierarchy.slider.value -= step);
        }

        public float CurrentSliderValue
        {
            get { return Mathf.Lerp(minValue_, maxValue_, sliderHierarchy.slider.value); }
            set { sliderHierarchy.slider.value = (value - minValue_) / (maxValue_ - minValue_); }
        }
    }
}
