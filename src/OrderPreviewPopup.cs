using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Preview of one map order before it is taken: the customer, the rewards and the decor tasks.
/// Slot 0 is the order in progress, slots 1 to 3 are the map's orders.
/// </summary>
public class OrderPreviewPopup : MonoBehaviour
{
    public static OrderPreviewPopup Instance
    {
        get { return _instance; }
    }

    public Image avatarImage;
    public Text descriptionText;
    public Text coinText;
    public Text gemText;
    public Text houseValueText;
    public Image boosterImage;
    /// <summary>
    /// One per task slot; each needs a NativeSizeScale.
    /// </summary>
    public Image[] taskImages;
    public BoosterScriptable boosterScriptable;

    /// <summary>
    /// The slot shown.
    /// </summary>
    [HideInInspector]
    public int orderID;

    private static OrderPreviewPopup _instance;

    private void Awake()
    {
        _instance = this;
    }

    public void ShowPopup(int slot)
    {
        orderID = slot;
        FactoryOrderData order = GetOrderData(slot);

        // customerId is 1-based.
        avatarImage.sprite = FactorySceneUI.Instance.customerDataScriptable.customerInfos[order.customerId - 1].avatar;
        descriptionText.text = order.description;
        houseValueText.text = order.houseValue.ToString();

        // A map order pays two of coin, gem and booster; the one it lacks is hidden.
        coinText.text = FactorySceneUI.Instance.templateList.ParseToString(order.coin);
        coinText.gameObject.SetActive(order.coin > 0);
        gemText.text = order.gem.ToString();
        gemText.gameObject.SetActive(order.gem > 0);
        boosterImage.sprite = GetBoosterSprite(order.booster);
        boosterImage.gameObject.SetActive(order.booster.Length > 0);

        for (int i = 0; i < taskImages.Length; i++)
        {
            if (i < order.factoryOrderTaskDatas.Count)
            {
                taskImages[i].gameObject.SetActive(true);
                taskImages[i].sprite = FactorySceneUI.Instance.GetDecorSprite(order.factoryOrderTaskDatas[i].itemId);
                taskImages[i].GetComponent<NativeSizeScale>().SetNativeSize();
            }
            else
            {
                taskImages[i].gameObject.SetActive(false);
            }
        }

        gameObject.SetActive(true);
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
    }

    public bool IsShowing()
    {
        return gameObject.activeInHierarchy;
    }

    public void ClosePopup()
    {
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
        gameObject.SetActive(false);
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
    }

    /// <summary>
    /// Takes the map order as the single factory order and flies the customer to the order panel.
    /// The order in progress (slot 0) is only shown again.
    /// </summary>
    public void AcceptOrder()
    {
        // The flight starts from avatarImage, so it is read before the popup hides.
        FactorySceneUI.Instance.OrderFly();

        if (orderID > 0)
        {
            ServiceCenter.Instance.playerData.currentInListOrder = orderID;
            FactorySceneUI.Instance.CreateAllNewOrder(orderID);
            MapPopup.Instance.ClosePopup();
        }
        else
        {
            FactorySceneUI.Instance.ShowOrderInfo(GetOrderData(orderID).id);
        }

        // Swaps the two avatars as the order view does.
        FactorySceneUI.Instance.ViewOrderNow();
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.switchOrderSound);

        ClosePopup();
    }

    /// <summary>
    /// Marks the map slot cancelled, so its marker can no longer be opened until the orders are
    /// refreshed.
    /// </summary>
    public void CancelOrder()
    {
        if (orderID > 0)
        {
            MapOrderData mapOrderData = ServiceCenter.Instance.playerData.mapOrderData;
            if (orderID == 1)
            {
                mapOrderData.order1Cancelled = true;
            }
            else if (orderID == 2)
            {
                mapOrderData.order2Cancelled = true;
            }
            else if (orderID == 3)
            {
                mapOrderData.order3Cancelled = true;
            }

            MapPopup.Instance.RefreshPopup();
        }

        ClosePopup();
    }

    private FactoryOrderData GetOrderData(int slot)
    {
        MapOrderData mapOrderData = ServiceCenter.Instance.playerData.mapOrderData;
        if (slot == 1)
        {
            return mapOrderData.order1Data;
        }
        else if (slot == 2)
        {
            return mapOrderData.order2Data;
        }
        else if (slot == 3)
        {
            return mapOrderData.order3Data;
        }

        // Slot 0: the order in progress is the one factory order held.
        return ServiceCenter.Instance.playerData.factoryOrderDatas[0];
    }

    private Sprite GetBoosterSprite(string id)
    {
        for (int i = 0; i < boosterScriptable.boosters.Count; i++)
        {
            if (boosterScriptable.boosters[i].id == id)
            {
                return boosterScriptable.boosters[i].sprite;
            }
        }

        return null;
    }
}
