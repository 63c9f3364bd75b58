/*
 * Lets one crafting material be dragged while the other two follow it with a short lag. A drop
 * within one world unit of the craft machine calls FinishCraft and hides all three slots. Any
 * other drop puts all three back at their slot centres. Pointer down and drag end both play a
 * scale punch, and the scale saved in Start is restored whenever the punch is killed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class MaterialUIDrag : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public CraftDecorPopup craftDecorPopup;
    public Transform other1;
    public Transform other2;

    public Item item;

    private Vector3 vScale;
    
    private Vector2 vOffset;
    private Camera camera;
    private bool canDrag;

    private Vector3 vVel1;
    private Vector3 vVel2;

    public void Start()
    {
        vScale = transform.localScale;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        canDrag = true;
        // Screen centre, used as the world origin in OnDrag.
        vOffset = new Vector2(Screen.width, Screen.height) * 0.5f;
        camera = Camera.main;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (canDrag == false)
            return;

        // One world unit per 100 pixels from the screen centre: on a 1920×1080 screen, a pointer
        // at (1060, 540) gives (1, 0, 0).
        var vWorldPos = ((Vector3)eventData.position - (Vector3)vOffset) * 0.01f;
        vWorldPos.z = 0f;

        transform.position = vWorldPos;
        // The followers ease toward the pointer with 0.05 s smoothing; vVel1 and vVel2 carry their
        // speeds from one call to the next.
        other1.position = Vector3.SmoothDamp(other1.position, vWorldPos, ref vVel1, 0.05f);
        other2.position = Vector3.SmoothDamp(other2.position, vWorldPos, ref vVel2, 0.05f);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (canDrag == false)
            return;
        Vector2 myPos = transform.position;
        Vector2 machinePos = craftDecorPopup.craftMachine.position;
        if ((myPos - machinePos).magnitude < 1f)
        {
            craftDecorPopup.FinishCraft();
            other1.localPosition = Vector3.zero;
            other2.localPosition = Vector3.zero;
            transform.localPosition = Vector3.zero;
            other1.transform.parent.gameObject.SetActive(false);
            other2.transform.parent.gameObject.SetActive(false);
            transform.parent.gameObject.SetActive(false);
        }
        else
        {
            other1.localPosition = Vector3.zero;
            other2.localPosition = Vector3.zero;
            transform.localPosition = Vector3.zero;
        }

        // A running punch is killed first; its OnKill restores vScale, so the new punch starts
        // from the saved scale.
        DG.Tweening.ShortcutExtensions.DOKill(transform, false);
        transform.DOPunchScale(new Vector3(0.1f, 0.1f, 0.0f), 0.4f, 2, 1).OnKill(() =>
        {
            transform.localScale = vScale;
        });
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        DG.Tweening.ShortcutExtensions.DOKill(transform, false);
        transform.DOPunchScale(new Vector3(0.1f, 0.1f, 0.0f), 0.4f, 2, 1).OnKill(() =>
        {
            transform.localScale = vScale;
        });
    }
}
