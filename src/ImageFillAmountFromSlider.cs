/*
 * Sets an Image's fill amount from the attached Slider, scaled to 0–1 across the slider's range.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class ImageFillAmountFromSlider : MonoBehaviour
{
    public Image fillImage;

    private Slider slider;

    // Start is called before the first frame update
    void Start()
    {
        slider = GetComponent<Slider>();
    }

    public void OnValueChanged()
    {
        // A value of 50 on a 0–200 slider fills 0.25.
        fillImage.fillAmount = (slider.value - slider.minValue) / (slider.maxValue - slider.minValue);
    }
}
