/*
 * Tracks a press and drag on this object's collider through Unity's mouse messages. A press is
 * refused while the parent Item reports IsNoTouch or while the pointer is over any UI element.
 * Dragging marks bDrag, and releasing clears both flags only after a drag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class ShopBlockButton : MonoBehaviour {

    private Item item;
    protected bool bPress = false;
    protected bool bDrag = false;
    private void Start()
    {       
        // Item comes from the parent and may be missing; OnMouseDown checks it before use.
        item = transform.parent.GetComponent<Item>();
    }
    private void Update()
    {
    }

    void OnMouseDown()
    {
        if (item && item.IsNoTouch())
        {
            bPress = false;
            return;
        }
        if (IsPointerOverUIObject())
        {
            bPress = false;
            return;
        }
        bPress = true;
        bDrag = false;
    }
    void OnMouseDrag()
    {
        if (!bPress)
            return;
        bDrag = true;
    }
    void OnMouseUp()
    {
        if (!bPress)
            return;
        if (!bDrag)
            return;
        bDrag = false;
        bPress = false;
    }
    void OnMouseUpAsButton()
    {
        if (!bPress)
            return;
        if (!bDrag)
            return;
        bDrag = false;
        bPress = false;
    }

    bool IsPointerOverUIObject()
    {
        // Raycasts every EventSystem raycaster at the mouse position, and any hit counts as over
        // UI.
        PointerEventData eventDataCurrentPosition = new PointerEventData(UnityEngine.EventSystems.EventSystem.current);
        eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        List<RaycastResult> results = new List<RaycastResult>();
        UnityEngine.EventSystems.EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        return results.Count > 0;
    }
}
