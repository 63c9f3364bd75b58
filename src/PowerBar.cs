/*
 * Sets an Image's fill to value/maxValue, or to the value's position between a minimum and a
 * maximum, tweening it over one second with DOTween. Optionally shows "value/max" text.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[RequireComponent(typeof(Image))]
public class PowerBar : MonoBehaviour
{
    public Image bar;
    public Text barText;

    private float targetFill;

    public void SetBarValue(double value, double maxValue)
    {
        // A maxValue of 0 gives an infinite or NaN fill.
        targetFill = (float)(value / maxValue);
        // Stops any running fill tween, so the new tween starts from the current fill.
        bar.DOKill();
        bar.DOFillAmount(targetFill, 1f);

        if (barText != null)
        {
            barText.text = value.ToString() + "/" + maxValue.ToString();
        }
    }

    public void SetBarValue(double value, double minValue, double maxValue)
    {
        // Example: value 30, min 10, max 50 gives 20/40 = 0.5. The text still shows "30/50"
        // because it uses the raw value.
        targetFill = (float)((value - minValue) / (maxValue - minValue));

        bar.DOKill();
        bar.DOFillAmount(targetFill, 1f);

        if (barText != null)
        {
            barText.text = value.ToString() + "/" + maxValue.ToString();
        }
    }
}
