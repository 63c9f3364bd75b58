/*
 * Shows a style-picker panel for its parent Item. The panel slides up from the bottom of the
 * screen and offers one button per level sprite, each with a price and a lock state. Picking a
 * button previews that style on the item with a fading highlight. Confirm charges gold and applies
 * the style, Close reverts the preview, and SendToStorage stores the item. Start builds the
 * buttons once, while OnEnable runs on every show (and again from Update when the scroll area
 * resizes) to reposition the panel, refresh locks and select the current level. Static fields hold
 * the one open panel, and billboardShowEvent reports each open (true) and close (false).
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Event with a bool argument, invoked with true when a panel opens and false when it closes.
/// </summary>
[System.Serializable]
public class BilboardShowingEvent : UnityEvent<bool>
{
};

public class BillboardVisible : MonoBehaviour
{
    /// <summary>
    /// State shared by all panels. Opening one panel closes the previously open one, and OnCLosed
    /// clears these fields again.
    /// </summary>
    public static bool IsBillboardShowing = false;
    public static Item BillboardItem = null;
    public static BillboardVisible BillboardShowing = null;
    public static BilboardShowingEvent billboardShowEvent = new BilboardShowingEvent();

    public Vector2 offset;
    /// <summary>
    /// Prefab cloned once per level sprite. It must have an Image as child 0, a Text, and children
    /// named "Image" and "LockText".
    /// </summary>
    public GameObject itemPref;
    /// <summary>
    /// highlight is a sprite copy laid over the item to preview the chosen style. It is created on
    /// the first selection and reused after that.
    /// </summary>
    private GameObject highlight, myHighlight;
	private SpriteRenderer parentSpriteRenderer;
	private RectTransform scrollRectTransform;
	
	private Item item;
    private Transform contentList;
	/// <summary>
	/// Set by SelectItem. Close reverts the item's sprite only when this is set, and Confirm
	/// charges and applies only when this is set or the item is unavailable.
	/// </summary>
	private bool bValueChanged;
	/// <summary>
	/// One-based level index of the current selection, so price lookups subtract 1. It is reset to
	/// 0 whenever the panel closes.
	/// </summary>
	private int nCurrentItemSelect;
    /// <summary>
    /// These three arrays run in parallel, indexed by level minus one, and are filled only in
    /// Start.
    /// </summary>
    private Button[] itemButtons;
    private Text[] itemPrices;
    private GameObject[] itemPriceBacks;
	/// <summary>
	/// Scroll area size recorded at the last OnEnable, compared in Update to detect a resize.
	/// </summary>
	private Vector2 vChildSize;
	private bool bStarted;
    private TrackingService trackingService;
	
    /// <summary>
    /// Unity calls OnEnable before Start on the first activation, so the button arrays may not
    /// exist yet. bStarted marks that Start has filled them.
    /// </summary>
    private void OnEnable()
    {
        if(item == null) item = transform.parent.GetComponent<Item>();
        if(parentSpriteRenderer == null) parentSpriteRenderer = transform.parent.GetComponent<SpriteRenderer>();
 
        if(scrollRectTransform == null)
        {
            scrollRectTransform = transform.GetChild(0).GetComponent<RectTransform>();
            if(contentList == null) contentList = scrollRectTransform.GetComponent<ScrollRect>().content.transform;
        }
        // At the 0.01 world scale set below, a scroll area 300 units tall spans 3 world units, so
        // the panel's target sits 1.5 units above the bottom centre of the view.
        Vector2 childSize = scrollRectTransform.sizeDelta * 0.01f;

        Vector3 newPos = transform.position;
        Vector3 pos = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0, 0));
        pos.z = 0.0f;
        newPos = pos + new Vector3(0, childSize.y * 0.5f, 0);
        // The panel starts 2 units below its target and rises over 0.3 s. After that, finishAnim
        // lets LateUpdate pin it at finalPos.
        transform.position = pos + Vector3.down * 2;
        finishAnim = false;
        transform.DOMoveY(newPos.y, 0.3f).OnComplete(() =>
        {
            finishAnim = true;
        });
        finalPos = newPos;

        // Dividing by the item's scale cancels it for this child. For example, an item scaled 2
        // gives a local scale of 0.005, which keeps an effective 0.01.
        transform.localScale = new Vector3(0.01f / item.transform.localScale.x, 0.01f / item.transform.localScale.y, 1);
		bValueChanged = false;

        // Closing the other panel first lets its OnCLosed clear the static fields before this
        // panel claims them.
        if (BillboardShowing && BillboardShowing != this)
        {
            BillboardShowing.Close();
        }
        BillboardShowing = this;
        IsBillboardShowing = true;
        billboardShowEvent.Invoke(true);
        BillboardItem = item;
		vChildSize = scrollRectTransform.sizeDelta;

		
		// An unavailable item starts at level 1. Non-frame items confirm at once, which buys level
		// 1 if it is priced and then closes the panel.
		if(bStarted && !item.isAvailable)
		{
			SelectItem(1);
			if(item.itemType != Item.ItemType.FRAME)
				Confirm();
		}
        else if(item)
        {
            try
            {
                Debug.Log("BillboardVisible OnEnable. This is safe work.");
                if(item.itemType == Item.ItemType.FRAME)
                {
                    // For frames, a level stays locked while its unlockValue is above the house
                    // level. DOKill stops any pulse, and that pulse's OnKill restores the button's
                    // scale.
                    for(int i = 0; i < item.itemLevelSprites.Length; i ++)
                    {
                        if(item.itemLevelSprites[i].unlockValue > ServiceCenter.Instance.playerData.houseValue.level) {
                            itemButtons[i].interactable = false;
                        }
                        else {
                            itemButtons[i].interactable = true;
                        }
                        
                        itemButtons[i].transform.DOKill();
                    }                
                }
                else
                {
                    foreach(Button bu in itemButtons)
                    {
                        bu.interactable = true;
                        bu.transform.DOKill();
                    }
                }
				// itemLevel is one-based. Its button pulses between its current scale and 0.9
				// indefinitely, and killing the tween restores the captured scale.
				Vector3 vOrg = itemButtons[item.itemLevel - 1].transform.localScale;
                Button itemButton = itemButtons[item.itemLevel - 1];
                itemButton.transform.DOScale(0.9f, 1f).SetLoops(-1, LoopType.Yoyo).OnKill(()=>{
                    itemButton.transform.localScale = vOrg;
                });
            }
            catch
            {

            }
        }

		// On re-shows, locks are recomputed for every item type, and a price back is hidden when
		// its text is empty (the style is free or already bought).
		if(bStarted)
        {
            for(int i = 0; i < itemButtons.Length; i ++)
            {
                if(item.itemLevelSprites[i].unlockValue > ServiceCenter.Instance.playerData.houseValue.level) {
                    itemButtons[i].interactable = false;
                }
                else {
                    itemButtons[i].interactable = true;
                }

                if(itemPrices[i].text.Length == 0) itemPriceBacks[i].SetActive(false);
                else itemPriceBacks[i].SetActive(true);
            }
        }

		if(item)
		{
            // A current level of 0 is treated as level 1.
            if(item.GetCurrentLevel() == 0) 
			    SelectItem(1);
            else
				SelectItem(item.GetCurrentLevel());
		}
		
        // Scrolls the room view out of the way. OnCLosed calls ScrollOnView(0.66f) to bring it
        // back.
        RoomSceneUI.Instance.ScrollOffView();        
    }

    private void OnDisable()
    {
        
    }

    private void Start()
    {
        bStarted = true;
        if(item)
		{
            itemButtons = new Button[item.itemLevelSprites.Length];
            itemPrices = new Text[item.itemLevelSprites.Length];
            itemPriceBacks = new GameObject[item.itemLevelSprites.Length];
            int noPriceIndex = -1;
            for(int i = 0; i < item.itemLevelSprites.Length; i ++)
            {
                GameObject newButton = Instantiate(itemPref);
				newButton.name = "Theme" + i;
                Transform imageTran = newButton.transform.GetChild(0);

                // calculate correct scale factor according to orginal image's scale
                
                Vector2 imgSizeVec = item.itemLevelSprites[i].sprite.bounds.size;
                // The image is first sized 140 high with the sprite's aspect ratio, so a 2:1
                // sprite gets 280×140.
                float ratio = imgSizeVec.x / imgSizeVec.y;
                float size = 140;
                RectTransform rt = imageTran.GetComponent<RectTransform>();
                rt.sizeDelta = new Vector2(size * ratio, size);


                imageTran.GetComponent<Image>().sprite = item.itemLevelSprites[i].sprite;
                // The scale maps the sprite's larger side to about 100 UI units. With 100 pixels
                // per unit, bounds of 2.5×1 give 250, a factor of 0.4, and a native width of 250
                // pixels becomes 100.
                float sizeInUnits = Mathf.Max(item.itemLevelSprites[i].sprite.bounds.size.x, item.itemLevelSprites[i].sprite.bounds.size.y) * 100;
                float scaleFactor = 100 / sizeInUnits;
                imageTran.GetComponent<Image>().SetNativeSize();
                imageTran.transform.localScale = new Vector3(scaleFactor, scaleFactor, 1);
                // Copied per iteration so each listener captures its own one-based level rather
                // than the final loop value.
                int index = i + 1;
                newButton.GetComponent<Button>().onClick.AddListener(() => {
					SelectItem(index);
				});
                itemPrices[i] = newButton.GetComponentInChildren<Text>();
                itemPriceBacks[i] = newButton.transform.Find("Image").gameObject;

                // A price of 0 marks a free style: the price is blank, the price back is hidden,
                // and the last free index is remembered for the reordering below.
                if(item.itemLevelSprites[i].price == 0)
                {
                    itemPrices[i].text = "";
                    itemPriceBacks[i].SetActive(false);
                    noPriceIndex = i;
                }
                else itemPrices[i].text = item.itemLevelSprites[i].price.ToString();

                // Passing false keeps the prefab's local layout under the scroll content instead
                // of preserving its world position.
                newButton.transform.SetParent(contentList, false);

                itemButtons[i] = newButton.GetComponent<Button>();

                // A locked button shows "Level", a line break and the house level needed to unlock
                // it.
                if(item.itemLevelSprites[i].unlockValue > ServiceCenter.Instance.playerData.houseValue.level) {
                    itemButtons[i].interactable = false;
                    newButton.transform.Find("LockText").GetComponent<Text> ().text = "Level\n" + item.itemLevelSprites[i].unlockValue;
                }
                else {
                    itemButtons[i].interactable = true;
                }
            }

            // Styles up to the last free one (price 0) are moved to the end of the list in order,
            // so paid styles show first. The loop runs only when a free style exists, because
            // noPriceIndex stays -1 otherwise.
            for (int i = 0; i <= noPriceIndex; i++)
            {
                itemButtons[i].transform.SetAsLastSibling();
            }

            // Repeats the unavailable-item handling, because the first OnEnable ran before the
            // buttons existed.
            if(!item.isAvailable)
			{
				SelectItem(1);
				if(item.itemType != Item.ItemType.FRAME)
					Confirm();
			}

            // UpdateTheme reruns whenever houseValue changes. OnDestroy removes this subscription
            // with the same pair.
            trackingService = ServiceCenter.Instance.GetService<TrackingService>();
            trackingService.AddTracking(ServiceCenter.Instance.playerData.houseValue, UpdateTheme);
		}
    }

    void Update()
    {
        // A resize of more than one UI unit reruns OnEnable. That replays the slide-in and
        // re-records vChildSize, so the rerun happens once per resize.
        if((scrollRectTransform.sizeDelta - vChildSize).magnitude > 1)
            OnEnable();
    }

    private bool finishAnim;
    private Vector2 finalPos;
    /// <summary>
    /// Once the slide-in finishes, the panel is held at finalPos every frame, even if its parent
    /// item moves. Because finalPos is a Vector2, z becomes 0.
    /// </summary>
    private void LateUpdate()
    {
        if(finishAnim)
            transform.position = finalPos;
    }

    void OnDestroy()
    {
        if (trackingService != null)
        {
            trackingService.RemoveTracking(ServiceCenter.Instance.playerData.houseValue, UpdateTheme);
        }
    }

    /// <summary>
    /// Returns true when an EventSystem raycast at the mouse position hits any UI element.
    /// </summary>
    private bool IsPointerOverUIObject() 
    {
        PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        return results.Count > 0;
    }

    private bool CloseIfClickedOutside(GameObject panel)
    {
        RectTransform rt = panel.GetComponent<RectTransform>();
        // Overlay canvases need a null camera for RectTransformUtility. This requires a Canvas on
        // this object.
        Camera cam = GetComponent<Canvas>().renderMode == RenderMode.ScreenSpaceOverlay? null : Camera.main;
        if (!RectTransformUtility.RectangleContainsScreenPoint(rt, Input.mousePosition, cam)) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Runs on a house level change. Frames recompute their locks, and every other item type
    /// unlocks all buttons.
    /// </summary>
    private void UpdateTheme()
    {
        if(item.itemType == Item.ItemType.FRAME)
        {
            for(int i = 0; i < item.itemLevelSprites.Length; i ++)
            {
                if(item.itemLevelSprites[i].unlockValue > ServiceCenter.Instance.playerData.houseValue.level) {
                    itemButtons[i].interactable = false;
                }
                else {
                    itemButtons[i].interactable = true;
                }
            }                
            return;
        }
        foreach(Button bu in itemButtons)
        {
            bu.interactable = true;
        }
    }

    /// <summary>
    /// index is one-based. The pulses and locks from the earlier selection are cleared first, then
    /// the chosen button is forced interactable even if its level is locked.
    /// </summary>
    public void SelectItem(int index)
    {
		if(item)
		{
            try
            {
                Debug.Log("BillboardVisible SelectItem. This is safe work.");
                if(item.itemType == Item.ItemType.FRAME)
                {
                    for(int i = 0; i < item.itemLevelSprites.Length; i ++)
                    {
                        if(item.itemLevelSprites[i].unlockValue > ServiceCenter.Instance.playerData.houseValue.level) {
                            itemButtons[i].interactable = false;
                        }
                        else {
                            itemButtons[i].interactable = true;
                        }
                        
                        itemButtons[i].transform.DOKill();
                    }                
                }
                else
                {
                    foreach(Button bu in itemButtons)
                    {
                        bu.interactable = true;
                        bu.transform.DOKill();
                    }
                }
				itemButtons[index - 1].interactable = true;
                
                // After the tutorial, the selected button also pulses toward 1.2, and killing that
                // tween resets its scale to one.
                if(TutorialManager.Instance.IsDone) {
                    Transform btranform = itemButtons[index - 1].transform;
                    btranform.DOScale(1.2f, 0.5f).SetLoops(-1, LoopType.Yoyo).OnKill(()=>{
                        btranform.localScale = Vector3.one;
                    });
                }

                // This scale is read after the DOKill calls above, whose OnKill callbacks have
                // already restored the earlier scale.
                Vector3 vOrg = itemButtons[index - 1].transform.localScale;
                Button itemButton = itemButtons[index - 1];
                itemButton.transform.DOScale(0.9f, 1f).SetLoops(-1, LoopType.Yoyo).OnKill(()=>{
                    itemButton.transform.localScale = vOrg;
                });
            }
            catch
            {

            }

            nCurrentItemSelect = index;
			// Previews the style on the item. Setting bValueChanged lets Close undo the preview
			// through ResetItemSprite.
			item.SetTempSpriteIndex(index);
			
			bValueChanged = true;
			if(item.itemType == Item.ItemType.FRAME)
			{
				// For frames, priced levels show the item's second notice and free levels hide it.
				if(item.itemLevelSprites[index - 1].price > 0)
					item.ShowNotice2();
				else
					item.HideNotice2();
			
				// The highlight fades in from alpha 0. Five yoyo loops go 0→1→0→1→0→1, ending
				// opaque. OnComplete and OnKill both set alpha 1, so an interrupted fade never
				// leaves the highlight invisible.
				if(highlight)
				{
					highlight.SetActive(true);
                    SpriteRenderer sp = highlight.GetComponent<SpriteRenderer>();
                    sp.sprite = item.itemLevelSprites[index - 1].sprite;
					highlight.transform.localScale = Vector3.one;
                    Color color = sp.color;
                    color.a = 0;
                    sp.color = color;
					sp.DOKill();
                    sp.DOFade(1f, 0.5f).SetLoops(5, LoopType.Yoyo).OnComplete(()=>{
                        color.a = 1;
                        sp.color = color;
                    }).OnKill(()=>{
                        color.a = 1;
                        sp.color = color;
                    });
				}
				else
				{
					// On the first selection, the highlight is created and parented to the item at
					// local zero, so it overlays the item exactly.
					highlight = Instantiate(RoomManager.Instance.currentSelectHighlight);
					highlight.name = "Highlight";
					SpriteRenderer sp = highlight.GetComponent<SpriteRenderer>();
					sp.sprite = item.itemLevelSprites[index - 1].sprite;
					highlight.transform.SetParent(item.transform);
					highlight.transform.localPosition = Vector3.zero;
					highlight.transform.localScale = Vector3.one;
                    Color color = sp.color;
                    color.a = 0;
                    sp.color = color;
                    sp.DOKill();
                    sp.DOFade(1f, 0.5f).SetLoops(5, LoopType.Yoyo).OnComplete(()=>{
                        color.a = 1;
                        sp.color = color;
                    }).OnKill(()=>{
                        color.a = 1;
                        sp.color = color;
                    });
				}
			}
			else
			{
				// Non-frame items highlight the item's current sprite, which already reflects the
				// preview set above.
				if(highlight)
				{
					highlight.SetActive(true);
                    SpriteRenderer sp = highlight.GetComponent<SpriteRenderer>();
                    sp.sprite = item.GetSpriteRenderer().sprite;
					highlight.transform.localScale = Vector3.one;
                    Color color = sp.color;
                    color.a = 0;
                    sp.color = color;
					sp.DOKill();
                    sp.DOFade(1f, 0.5f).SetLoops(5, LoopType.Yoyo).OnComplete(()=>{
                        color.a = 1;
                        sp.color = color;
                    }).OnKill(()=>{
                        color.a = 1;
                        sp.color = color;
                    });
				}
				else
				{
					highlight = Instantiate(RoomManager.Instance.currentSelectHighlight);
					highlight.name = "Highlight";
					SpriteRenderer sp = highlight.GetComponent<SpriteRenderer>();
					sp.sprite = item.GetSpriteRenderer().sprite;
					highlight.transform.SetParent(item.transform);
					highlight.transform.localPosition = Vector3.zero;
					highlight.transform.localScale = Vector3.one;
                    Color color = sp.color;
                    color.a = 0;
                    sp.color = color;
                    sp.DOKill();
                    sp.DOFade(1f, 0.5f).SetLoops(5, LoopType.Yoyo).OnComplete(()=>{
                        color.a = 1;
                        sp.color = color;
                    }).OnKill(()=>{
                        color.a = 1;
                        sp.color = color;
                    });
				}
			}
		}
    }

    /// <summary>
    /// Flowers and pieces are never charged. Other types pay the price of the selected level,
    /// looked up at index nCurrentItemSelect minus one.
    /// </summary>
    public void Confirm()
    {
		if(item)
		{
			if(bValueChanged || !item.isAvailable)
			{
				if(item.itemType != Item.ItemType.FLOWER && item.itemType != Item.ItemType.PIECE)
				{
					{
					    int nPrice = item.itemLevelSprites[nCurrentItemSelect - 1].price;
					    if(nPrice > 0)
					    {
                            // With too little gold, the alert shows and the method returns early.
                            // The panel stays open and the preview stays in place.
                            if(nPrice > ServiceCenter.Instance.playerData.gold.value)
                            {
                                // not enough coin
                                RoomSceneUI.Instance.ShowCoinLimitAlert();
                                return;
                            }
                            // The deduction goes through the tracking service so listeners see the
                            // new gold value. The cleared price text lets the next OnEnable hide
                            // its price back.
                            ServiceCenter.Instance.playerData.gold.value -= nPrice;
                            trackingService.UpdateObject(ServiceCenter.Instance.playerData.gold);
                            itemPrices[nCurrentItemSelect - 1].text = "";
                            RoomSceneUI.Instance.ShowBuyItemFx(item.transform);
					    }						
					}
				}

                {
                    // The style is applied whether or not it cost anything.
                    item.ApplySprite();
                }
			}
		}
        
        if(item)
		{
            // Confirm reports true to the item, while Close reports false.
            item.OnBillboardClosed(true);
		}
		
        OnCLosed();

		if(highlight)
			highlight.SetActive(false);
		if(myHighlight)
			myHighlight.SetActive(false);

        // Closing resets the selection, restores the locks and stops every button pulse; each
        // OnKill puts its scale back.
        nCurrentItemSelect = 0;
        if(item.itemType == Item.ItemType.FRAME)
        {
            for(int i = 0; i < item.itemLevelSprites.Length; i ++)
            {
                if(item.itemLevelSprites[i].unlockValue > ServiceCenter.Instance.playerData.houseValue.level) {
                    itemButtons[i].interactable = false;
                }
                else {
                    itemButtons[i].interactable = true;
                }
                
                itemButtons[i].transform.DOKill();
            }                
        }
        else
        {
            foreach(Button bu in itemButtons)
            {
                bu.interactable = true;
                bu.transform.DOKill();
            }
        }
    }

    /// <summary>
    /// Cancels the choice: a previewed style is reverted only if SelectItem ran since the panel
    /// opened.
    /// </summary>
    public void Close()
    {
		if(item && bValueChanged)
			item.ResetItemSprite();

        if(item)
		{
            item.OnBillboardClosed(false);
		}
        
        OnCLosed();

        if(highlight)
			highlight.SetActive(false);
		if(myHighlight)
			myHighlight.SetActive(false);
		
        nCurrentItemSelect = 0;
        if(item.itemType == Item.ItemType.FRAME)
        {
            for(int i = 0; i < item.itemLevelSprites.Length; i ++)
            {
                if(item.itemLevelSprites[i].unlockValue > ServiceCenter.Instance.playerData.houseValue.level) {
                    itemButtons[i].interactable = false;
                }
                else {
                    itemButtons[i].interactable = true;
                }
                
                itemButtons[i].transform.DOKill();
            }                
        }
        else
        {
            foreach(Button bu in itemButtons)
            {
                bu.interactable = true;
                bu.transform.DOKill();
            }
        }
    }

    public void SendToStorage()
    {
        if(item)
		{
            // Items that are not available cannot be stored.
            if(!item.isAvailable)
                return;
            if(item.itemType == Item.ItemType.FLOWER)
			{
                item.isStored = true;
                
                if (RoomSceneUI.Instance != null)
                {
                    RoomSceneUI.Instance.StoreDecorItem(item);
                }

                // The panel is moved off the item before the item shrinks, so it is not scaled
                // down with it; both go when the shrink ends.
                base.transform.parent = item.transform.parent;
                item.transform.DOScale(Vector3.zero, 0.3f).OnComplete(()=>{
                    Destroy(item.gameObject);
                    Destroy(gameObject);
                });
            }
            else if(item.itemType == Item.ItemType.PIECE)
            {
                item.isStored = true;
                
                // During the shrink, the panel is lifted off the piece. Afterwards it returns
                // under the piece, the piece is hidden, and its scale is reset to one for its next
                // appearance.
                base.transform.parent = item.transform.parent;
                item.transform.DOScale(Vector3.zero, 0.3f).OnComplete(()=>{
                    base.transform.parent = item.transform;
                    item.gameObject.SetActive(false);
                    item.transform.localScale = Vector3.one;
                });

                if (RoomSceneUI.Instance != null)
                {
                    RoomSceneUI.Instance.StoreDecorItem(item);
                }
            }
        }

        OnCLosed();

        if(highlight)
			highlight.SetActive(false);
		if(myHighlight)
			myHighlight.SetActive(false);
		
        nCurrentItemSelect = 0;
        if(item.itemType == Item.ItemType.FRAME)
        {
            for(int i = 0; i < item.itemLevelSprites.Length; i ++)
            {
                if(item.itemLevelSprites[i].unlockValue > ServiceCenter.Instance.playerData.houseValue.level) {
                    itemButtons[i].interactable = false;
                }
                else {
                    itemButtons[i].interactable = true;
                }
                
                itemButtons[i].transform.DOKill();
            }                
        }
        else
        {
            foreach(Button bu in itemButtons)
            {
                bu.interactable = true;
                bu.transform.DOKill();
            }
        }
    }

    /// <summary>
    /// The panel slides 2 units down over 0.3 s and then deactivates. finishAnim is false meanwhile
    /// so LateUpdate does not pin it in place.
    /// </summary>
    void OnCLosed()
    {
		finishAnim = false;
        transform.DOMoveY(transform.position.y - 2, 0.3f).OnComplete(()=>{
			finishAnim = true;
            gameObject.SetActive(false);
        });
		
        if(item)
            item.SetNoTouch(false);
        if(RoomSceneUI.Instance)
            RoomSceneUI.Instance.ScrollOnView(0.66f);

        // The shared state is cleared and the close is broadcast before the slide-out finishes.
        IsBillboardShowing = false;
        billboardShowEvent.Invoke(false);
        BillboardItem = null;
        BillboardShowing = null;
    }

    /// <summary>
    /// Forwards to the item's own GoBottomLayer.
    /// </summary>
    public void GoBottomLayer()
    {
        if(item)
		{
            item.GoBottomLayer();
		}
    }
}
