using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Added by CircularScrollView to each of its children, so a drag on a child turns the ring.
/// </summary>
public class CircularScrollChild : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    CircularScrollView scrollView;

    void Awake()
    {
        // The view parents the child before adding this component.
        scrollView = transform.parent.GetComponent<CircularScrollView>();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        scrollView.StartScroll(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        scrollView.Scrolling(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        scrollView.EndScroll(eventData);
    }
}
