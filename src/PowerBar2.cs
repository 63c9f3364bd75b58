/*
 * A bar that shows progress with an Image fill and also shrinks its own width to match. Unlike
 * PowerBar there is no tween, and the fill is clamped. Start records the full width and empties
 * the bar. Either SetBarValue overload may run before Unity calls Start and will initialise the
 * bar first.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class PowerBar2 : MonoBehaviour
{
    public Image bar;
    public Text barText;

    private float targetFill;
    /// <summary>
    /// The bar's full size, captured before it is shrunk to zero width. Every later width is a
    /// fraction of vSize.x.
    /// </summary>
    Vector2 vSize;

    /// <summary>
    /// Makes Start run only once, whether Unity calls it or SetBarValue does first.
    /// </summary>
    bool bStarted = false;

    void Start()
    {
        if (bStarted)
        {
            return;
        }
        vSize = bar.rectTransform.sizeDelta;
        bar.fillAmount = 0;
        bar.rectTransform.sizeDelta = new Vector2(0, vSize.y);

        bStarted = true;
    }

    public void SetBarValue(double value, double maxValue)
    {
        if (!bStarted) Start();

        targetFill = (float)(value / maxValue);


        // Example: value 75 and max 100 give 0.75, so the width is 0.75 × vSize.x. Values over max
        // clamp to full width, and a maxValue of 0 gives a non-finite ratio.
        bar.fillAmount = Mathf.Clamp01(targetFill);
        bar.rectTransform.sizeDelta = new Vector2(bar.fillAmount * vSize.x, vSize.y);

        if (barText != null)
        {
            // "N0" rounds to whole numbers with group separators, using the current culture.
            barText.text = value.ToString("N0") + "/" + maxValue.ToString("N0");
        }
    }

    public void SetBarValue(double value, double minValue, double maxValue)
    {
        if (!bStarted) Start();

        targetFill = (float)((value - minValue) / (maxValue - minValue));

        bar.fillAmount = Mathf.Clamp01(targetFill);
        bar.rectTransform.sizeDelta = new Vector2(bar.fillAmount * vSize.x, vSize.y);

        if (barText != null)
        {
            barText.text = value.ToString("N0") + "/" + maxValue.ToString("N0");
        }
    }
}
