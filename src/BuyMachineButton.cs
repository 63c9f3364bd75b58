/*
 * Styles a buy button by whether the player's gold covers its cost. SetCost stores and formats the
 * cost, and UpdateGold runs from SetCost and on each tracked gold change to dim the image and hide
 * the effect when gold is short.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyMachineButton : MonoBehaviour
{
    public Image material;
    public Text costText;
    public Outline costTextOutline;
    public Color costColor;
    public Color costColor2;
    public Color costOutlineColor;
    public Color costOutlineColor2;
    public GameObject fxObject;
    private TrackingService trackingService;
    private double dCost;

    private void Start()
    {
        trackingService = ServiceCenter.Instance.GetService<TrackingService>();
        trackingService.AddTracking(ServiceCenter.Instance.playerData.gold, UpdateGold);
    }

    private void OnDestroy()
    {
        // trackingService is only set in Start, so an object destroyed before Start skips the
        // removal.
        if (trackingService != null)
        {
            trackingService.RemoveTracking(ServiceCenter.Instance.playerData.gold, UpdateGold);
        }
    }

    private void UpdateGold()
    {
        // Gold equal to the cost counts as affordable. For example, cost 500 with 300 gold sets
        // alpha 0.6, applies the second colours and hides fxObject.
        if (dCost > ServiceCenter.Instance.playerData.gold.value)
        {
            Color color = material.color;
            color.a = 0.6f;
            material.color = color;

            costText.color = costColor2;
            costTextOutline.effectColor = costOutlineColor2;
            fxObject.SetActive(false);
        }
        else
        {
            Color color = material.color;
            color.a = 1.0f;
            material.color = color;

            costText.color = costColor;
            costTextOutline.effectColor = costOutlineColor;
            fxObject.SetActive(true);
        }
    }

    public void SetCost(double cost)
    {
        dCost = cost;
        costText.text = FactorySceneUI.Instance.templateList.ParseToString(cost);

        // Applies the style at once rather than waiting for the next gold change.
        UpdateGold();
    }
}
