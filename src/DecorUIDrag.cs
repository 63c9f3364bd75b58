/*
 * Lets the player drag a decor icon out of its UI panel and drop the matching item into the room.
 * OnBeginDrag reparents the icon to the root and records the distance from the icon to the item's
 * origin. Each OnDrag moves the icon with the pointer, eases its image scale and fills the
 * closeness bars by how much of that distance is covered. OnEndDrag activates the item at the
 * clamped drop point and asks RoomSceneUI whether it claims the order, choosing the sound and
 * bonus display by the answer. OnBeginDrag must run first, since it sets canDrag and the fields
 * the other handlers read.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DecorUIDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public Item item;

    private Vector3 vScale;
    /// <summary>
    /// Holds the velocity that SmoothDamp carries between OnDrag calls; it is reset to zero at the
    /// start of each drag.
    /// </summary>
    private Vector3 vVel;
    private Transform parent;
    private Vector2 vOffset;
    private Transform imageChild;
    /// <summary>
    /// Holds the planar distance, taken at drag start, between the item's origin and the icon; the
    /// bars measure progress against it.
    /// </summary>
    private float fInitLength;
    public Camera mainCamera;
    public Camera uiCamera;
    /// <summary>
    /// OnBeginDrag sets this, and OnDrag and OnEndDrag return at once until it is true.
    /// </summary>
    private bool canDrag = false;
    public PowerBar2 orderPositionCheck;
    public GameObject orderPositionCheckSafe;
    public Text orderBonusCheck;
    public GameObject receiptOrderPositionCheckSafe;
    public Text receiptOrderBonusCheck;
    public int siblingIndex;
    public void OnBeginDrag(PointerEventData eventData)
    {
        canDrag = true;
        vScale = transform.localScale;
        vVel = Vector3.zero;
        parent = transform.parent;
        // SetParent places the icon as the last child of the root, so it draws above the panel it
        // came from.
        transform.SetParent(transform.root);
        // Holds the screen center in pixels, for example (540, 960) on a 1080x1920 screen; OnDrag
        // subtracts it so pointer coordinates are relative to the center.
        vOffset = new Vector2(Screen.width, Screen.height) * 0.5f;
        imageChild = transform.Find("Image");
        imageChild.GetComponent<RectTransform>().SetPivot(new Vector2(0.5f, 0.5f));
        Vector3 nToPos = item.GetOriginPosition();
        nToPos.z = 0;
        Vector3 nFromPos = transform.position;
        nFromPos.z = 0;
        // Both points drop z, so fInitLength is a distance in the x-y plane only.
        fInitLength = (nToPos - nFromPos).magnitude;

        imageChild.localPosition = Vector3.zero;
        orderBonusCheck.text = RoomSceneUI.Instance.decorTaskBonus + "%";
        receiptOrderBonusCheck.text = RoomSceneUI.Instance.decorTaskBonus + "%";
        RoomSceneUI.Instance.uiDragOutline.transform.SetAsLastSibling();
        RoomSceneUI.Instance.orderPositionCheck.transform.SetAsLastSibling();
        RoomSceneUI.Instance.uiDragOutline.sprite = imageChild.GetComponent<Image>().sprite;
        RoomSceneUI.Instance.uiDragOutline.gameObject.SetActive(true);
        SoundManager.Instance.PlayPositioningSound();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!canDrag) return;
        // The target scale is the UI camera's viewport rect size times 0.9, so a full-screen rect
        // (1, 1) gives 0.9. SmoothDamp approaches it over roughly 0.1 seconds.
        Vector3 vTargetScale = new Vector3(uiCamera.rect.width, uiCamera.rect.height, 1.0f);
        imageChild.localScale = Vector3.SmoothDamp(imageChild.localScale, vTargetScale * 0.9f, ref vVel, 0.1f);
        // Converts pointer pixels relative to the center by a factor of 0.01, then shifts them one
        // unit left and one up. For example, a pointer 300 px right of center gives x = 3 - 1 = 2.
        Vector3 vTargetMouse = (Vector3)(eventData.position - vOffset) * 0.01f;
        vTargetMouse.x += -1.0f;
        vTargetMouse.y += 1.0f;
        vTargetMouse.z = 0.0f;
        transform.position = vTargetMouse;
        RoomSceneUI.Instance.orderPositionCheck.gameObject.SetActive(true);
        // The shared check widget uses the same point times 100, minus half the image width, so it
        // sits to the left of the icon's center.
        RoomSceneUI.Instance.orderPositionCheck.transform.localPosition = vTargetMouse * 100 - new Vector3(imageChild.GetComponent<RectTransform>().sizeDelta.x * 0.5f, 0, 0);
        RoomSceneUI.Instance.uiDragOutline.transform.position = imageChild.position;
        RoomSceneUI.Instance.uiDragOutline.transform.localScale = imageChild.localScale * 0.9f;

        // Offsets the pointer 100 px left and up before converting to world space; OnEndDrag uses
        // the same offset for the drop point.
        Vector3 targetMouse = mainCamera.ScreenToWorldPoint((Vector3)eventData.position + new Vector3(-100,100));
        targetMouse.z = 0;
        Vector3 curPos = item.GetOriginPosition();
        curPos.z = 0;

        float length = (curPos - targetMouse).magnitude;
        // Capping at fInitLength keeps distance between 0 and fInitLength, so the bar never goes
        // negative.
        if (length > fInitLength) length = fInitLength;

        // For example, fInitLength 5 and a current length of 1 give distance 4 and a ratio of 0.8,
        // which is below the 0.9 threshold.
        float distance = fInitLength - length;
        orderPositionCheck.SetBarValue(distance, fInitLength);
        RoomSceneUI.Instance.orderPositionCheck.SetBarValue(distance, fInitLength);
        SoundManager.Instance.PositioningSound(distance / fInitLength);
        // At a ratio of 0.9 or more, the receipt and shared safe markers show; the local safe
        // marker stays hidden in both branches.
        if ((distance / fInitLength) >= 0.9f)
        {
            orderPositionCheckSafe.SetActive(false);
            receiptOrderPositionCheckSafe.SetActive(true);
            RoomSceneUI.Instance.orderPositionCheckSafe.SetActive(true);
        }
        else
        {
            orderPositionCheckSafe.SetActive(false);
            receiptOrderPositionCheckSafe.SetActive(false);
            RoomSceneUI.Instance.orderPositionCheckSafe.SetActive(false);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!canDrag) return;
        item.gameObject.SetActive(true);
        item.isAvailable = true;
        Vector2 vFinalPos = mainCamera.ScreenToWorldPoint(eventData.position + new Vector2(-100, 100));
        // The clamp bounds are half the screen size divided by 100, so a 1920-wide screen allows x
        // from -9.6 to 9.6.
        var min = new Vector2(-(float)Screen.width / 200f, -(float)Screen.height / 200f);
        var max = new Vector2(Screen.width / 200f, Screen.height / 200f);
        vFinalPos.x = Mathf.Clamp(vFinalPos.x, min.x, max.x);
        vFinalPos.y = Mathf.Clamp(vFinalPos.y, min.y, max.y);
        // The item is moved to the drop point at z -2.5 before CheckOrderClaim is called with it.
        item.transform.position = new Vector3(vFinalPos.x, vFinalPos.y, -2.5f);
        if (RoomSceneUI.Instance.CheckOrderClaim(item))
        {
            // On a claim, the item's GoOrg runs, the receipt bonus widgets turn on, the piece bar
            // updates and the bonus rate shows at the drop point.
            item.GoOrg();
            orderPositionCheckSafe.SetActive(false);
            orderPositionCheckSafe.transform.localScale = Vector3.one;
            orderBonusCheck.transform.parent.gameObject.SetActive(true);
            receiptOrderPositionCheckSafe.SetActive(true);
            receiptOrderBonusCheck.transform.parent.gameObject.SetActive(true);
            RoomSceneUI.Instance.SetPieceBarValue();
            RoomSceneUI.Instance.ShowBonusRate(vFinalPos, siblingIndex);
            SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.decorPositionPerfectSound);
        }
        else
        {
            SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.decorPositionSound);
        }
        // In both outcomes the shared drag widgets and this icon are hidden, and the positioning
        // sound started in OnBeginDrag stops.
        RoomSceneUI.Instance.orderPositionCheck.gameObject.SetActive(false);
        RoomSceneUI.Instance.orderPositionCheckSafe.SetActive(false);
        RoomSceneUI.Instance.uiDragOutline.gameObject.SetActive(false);
        gameObject.SetActive(false);
        SoundManager.Instance.StopPositioningSound();
    }
}
