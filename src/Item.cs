/*
 * Drives one placeable room object. It picks its sprite from its level, registers itself with the
 * room manager on its first frame, follows the pointer while dragged, and saves or loads its
 * level, position, flip and prices as JSON. Presses arrive through Unity's mouse callbacks or the
 * EventSystem drag interfaces, which only set bPress, bDrag and vTouch. Update reads those fields
 * each frame to move the item by moveType and to drive the shared position-check bar and sound.
 * StartDrag and EndDrag bracket a drag, locking and then restoring camera pan and zoom. Level
 * previews live in nTempLevel until ApplySprite commits them to itemLevel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Events;

/// <summary>
/// Lifecycle, tap, notice and shop hooks are virtual, and many have empty bodies here, so
/// subclasses can override them. The collider is replaced by a BoxCollider2D whenever the sprite
/// changes.
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class Item : MonoBehaviour,  IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public enum ItemType
    {
        DECOR,
        INTERACT,
        FLOWER,
        PIECE,
        TRASH,
        FRAME
    }

    /// <summary>
    /// Selects the branch Update takes while dragging. STILL never moves, and the EventSystem drag
    /// handlers ignore it. MOVEABLE_RANGE is clamped to a box around the origin. MOVEABLE_BASE
    /// moves only where a base collider contains the item's four edge points. MOVEABLE_ALL moves
    /// anywhere that stays inside the viewport margins.
    /// </summary>
    public enum MoveType
    {
        STILL,
        MOVEABLE_RANGE,
        MOVEABLE_BASE,
        MOVEABLE_ALL
    }

    /// <summary>
    /// Bit flags that can be combined. The lowest value is Floor = 2, so bit 0 is never set by
    /// these members.
    /// </summary>
    [Flags]
    public enum TargetTag
    {
        Floor = (1 << 1),
        Bed = (1 << 2),
        Wardrobe = (1 << 3),
        Bookshelf = (1 << 4),
        Bottle = (1 << 5),
        Cup = (1 << 6)
    }

    /// <summary>
    /// Overwritten in Start with the room manager's object name, an underscore and this object's
    /// name.
    /// </summary>
    public string itemID = "";

    public bool IsLeftSide = true;
    public bool isEditMode = true;

    /// <summary>
    /// Decides which room manager lists Update adds the item to, and whether Start and ReloadData
    /// pick a sprite by level.
    /// </summary>
    public Item.ItemType itemType = Item.ItemType.DECOR;

    public Item.MoveType moveType = Item.MoveType.STILL;

    [EnumFlag]
    public Base.BaseType baseType = 0;

    [EnumFlag]
    public Item.TargetTag targetTag = 0;

    [EnumFlag]
    public Item.TargetTag interactTag = 0;

    public int itemLevel;

    /// <summary>
    /// Offsets relative to the origin position vOrg, not world positions. For example, with vOrg
    /// (2,0) and min (-1,-1), max (1,1), a MOVEABLE_RANGE drag is held within x 1..3 and y -1..1.
    /// </summary>
    public Vector2 moveRangeMin;
    public Vector2 moveRangeMax;

    /// <summary>
    /// Indexed by level minus one, so level 1 uses element 0 and level 3 uses element 2. Level 0
    /// uses itemSlotSprite instead.
    /// </summary>
    public ItemLevelSprite[] itemLevelSprites;
    public Sprite itemSlotSprite;
    public int basePrice;
    public int itemValue = 0;

    public Item masterItem;
    public Item[] followItems;

    public bool isKeepLayer = false;
    public bool isAvailable = false;
    public bool isStored = false;
    public bool isBase = false;
    public bool isFollowBase = false;
    public int flowerDecorID;
    public int adsPrice = 0;
    public Material outlineTopMat;

    /// <summary>
    /// -1 means no override. Any other value forces isStored (1 gives true, others false) on the
    /// next LoadData, which then sets the field back to -1.
    /// </summary>
    [HideInInspector]
    public int overrideStored = -1;
    [HideInInspector]
    public UnityEvent availableCallback;
    [HideInInspector]
    public DecorUIDrag decorUIDrag = null;

    public float[] itemPriceRate;
    public int taskIndex;

    // helper variables - protected
    protected bool bPress = false;
    protected bool bDrag = false;
    /// <summary>
    /// Set when the pointer has moved off the collider before a drag started. The rest of that
    /// press then neither drags nor taps.
    /// </summary>
    protected bool bNoDrag = false;
    protected bool bNoTouch = false;
    protected bool bInteract = false;

    /// <summary>
    /// While true, SaveData writes nothing. LoadData sets it for a stored flower, and ApplySprite
    /// clears it for flowers.
    /// </summary>
    protected bool bSkipSave = false;

    /// <summary>
    /// Origin z, restored by GoOrg together with vOrg.
    /// </summary>
    protected float fZOrg;
    /// <summary>
    /// Latest pointer position in world space, written by the mouse and drag callbacks and read by
    /// Update.
    /// </summary>
    protected Vector2 vTouch;
    /// <summary>
    /// Position captured in Awake. The move range, the distance to the bar and GoOrg are all
    /// measured from it.
    /// </summary>
    protected Vector2 vOrg;
    protected Vector3 vLastPos;
    protected Collider2D itemCollider;
    protected SpriteRenderer spriteRenderer;
    /// <summary>
    /// Collider edges relative to the transform, refreshed whenever the collider is rebuilt.
    /// MOVEABLE_BASE dragging tests these four points against base colliders.
    /// </summary>
    protected float fOffsetLeft;
    protected float fOffsetRight;
    protected float fOffsetTop;
    protected float fOffsetBottom;
    /// <summary>
    /// Level currently shown, which can differ from itemLevel while a preview is active. SaveData
    /// compares the two to decide which sprite name to store.
    /// </summary>
    protected int nTempLevel = 0;

    /// <summary>
    /// Outline copy of the sprite, created the first time it is needed, then only toggled on and
    /// off.
    /// </summary>
    protected GameObject outlineTopObject = null;
    protected SpriteRenderer windowRenderer = null;
    protected Sprite windowTempSprite = null;
    protected bool bPrevFlipX;
    protected GameObject interactPointObject = null;

    /// <summary>
    /// -1 while no press is active. OnMouseDown stores the real time of the press, and OnMouseDrag
    /// ignores events while the value is negative.
    /// </summary>
    protected float timer = -1f;
    /// <summary>
    /// Filled once in Start, for MOVEABLE_BASE items only, from every base type the item has.
    /// </summary>
    protected List<GameObject> baseObjects = new List<GameObject>();
    protected List<Collider2D> baseColliders = new List<Collider2D>();

    
    protected RoomItemData roomItemDataRef = null;
    protected TrackingService trackingService = null;
    protected bool bFirstUpdate = true;

    protected virtual void OnEnable() {
    }

    /// <summary>
    /// Fetches the renderer lazily so callers can use it before Awake has run.
    /// </summary>
    public SpriteRenderer GetSpriteRenderer()
    {
        if (spriteRenderer==null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
        return spriteRenderer;
    }

    // OVERRIDE
    protected virtual void Awake()
    {
        // vOrg is taken here, before Start or LoadData can move the transform, so it keeps the
        // scene-authored position.
        spriteRenderer = GetComponent<SpriteRenderer>();
        itemCollider = GetComponent<Collider2D>();

        vOrg = transform.position;
        fZOrg = transform.position.z;
    }

    // OVERRIDE
    protected virtual void Start()
    {
        // Runs in Start rather than Awake, so RoomManager.Instance must already exist by then.
        itemID = RoomManager.Instance.name + "_" + name;

        // Specify edit mode or other mode
        if (SceneManager.GetActiveScene().name == "RoomScene")
        {
            isEditMode = true;

            if (transform.Find("EditModeOnly") != null)
            {
                transform.Find("EditModeOnly").gameObject.SetActive(true);
            }            
        } else
        {
            isEditMode = false;

            if (transform.Find("EditModeOnly") != null)
            {
                transform.Find("EditModeOnly").gameObject.SetActive(false);
            }
        }

        if (itemType != ItemType.INTERACT)
        {
            if (transform.Find("Window") != null)
            {
                windowRenderer = transform.Find("Window").GetComponent<SpriteRenderer>();
            }

            // Level 0 shows the slot sprite. Levels above 1 show element level minus one; for
            // example, level 3 uses itemLevelSprites[2]. Level 1 matches neither test, so a
            // non-flower item at level 1 keeps the sprite already on its renderer. A level past
            // the array end is only logged.
            if (itemLevel == 0)
            {
                ChangeSprite(itemSlotSprite);
                // The window sprite is remembered so ResetItemSprite can put it back on a level 0
                // item.
                if (windowRenderer) windowTempSprite = windowRenderer.sprite;
            } else
            if (itemLevelSprites.Length > 0 && itemLevel > 1)
            {
                if (itemLevel - 1 < itemLevelSprites.Length)
                {
                    ChangeSprite(itemLevelSprites[itemLevel - 1].sprite);
                    if (windowRenderer) windowRenderer.sprite = itemLevelSprites[itemLevel - 1].sprite2;
                } else {
                    Debug.LogError("Can't change sprite because: itemLevel = " + itemLevel + " and itemLevelSprites.Length = " + itemLevelSprites.Length + "\n");
                }
            }
            else if (itemType == ItemType.FLOWER)
            {
                ChangeSprite(itemSlotSprite);
            }
        }

        nTempLevel = itemLevel;

        if (moveType == MoveType.MOVEABLE_BASE)
        {
            // Walks every defined base type and collects the room's base object and all of its
            // colliders for each one that HasBase reports, so Update can test them during a drag.
            foreach (Base.BaseType type in Enum.GetValues(typeof(Base.BaseType)))
            {
                if (HasBase(type))
                {
                    GameObject baseObj = RoomManager.Instance.GetBaseByType(type);
                    baseObjects.Add(baseObj);

                    baseColliders.AddRange(baseObj.GetComponents<Collider2D>());
                }
            }
        }

        if (itemCollider)
        {
            // Left and bottom take the negative half-extent and right and top the positive one,
            // each shifted by the collider offset. For example, extents (1, 0.5) and offset (0.2,
            // 0) give left -0.8, right 1.2, top 0.5 and bottom -0.5.
            fOffsetLeft = -itemCollider.bounds.extents.x + itemCollider.offset.x;
            fOffsetRight = itemCollider.bounds.extents.x + itemCollider.offset.x;
            fOffsetTop = itemCollider.bounds.extents.y + itemCollider.offset.y;
            fOffsetBottom = -itemCollider.bounds.extents.y + itemCollider.offset.y;
        }

        // A left-side item standing on the right wall starts mirrored. MOVEABLE_BASE dragging
        // applies the same rule again each time it moves.
        if (IsLeftSide && baseType == Base.BaseType.RIGHTWALL)
        {
            spriteRenderer.flipX = true;
        }

        TutorialSupporter.Instance.DoYouNeedMyTransform(transform);

        trackingService = ServiceCenter.Instance.GetService<TrackingService>();
    }
    // OVERRIDE
    protected virtual void Update()
    {
        // Registration runs once, on the first frame. The flag is cleared even when no room
        // manager exists, so a missing manager on that frame means the item is never registered.
        // Base decor goes to the base list, decor that does not keep its layer goes to the layer
        // list, and every other type goes to the layer list, with flowers also added to the flower
        // list.
        if (bFirstUpdate)
        {
            if (RoomManager.Instance)
            {
                RoomManager.Instance.roomItems.Add(this);

                if (itemType == ItemType.DECOR)
                {
                    if (isBase)
                    {
                        RoomManager.Instance.roomBaseItems.Add(this);
                    } else
                    if (!isKeepLayer)
                    {
                        RoomManager.Instance.roomCanLayerItems.Add(this);
                    }
                } else
                {
                    RoomManager.Instance.roomCanLayerItems.Add(this);

                    if (itemType == ItemType.FLOWER)
                    {
                        RoomManager.Instance.roomFlowerItems.Add(this);
                    }
                }
            }

            bFirstUpdate = false;
        }

        if (moveType == MoveType.MOVEABLE_RANGE)
        {
            // Update only moves the item while bDrag is set, which happens either through
            // OnMouseDrag or through the EventSystem drag handlers.
            if (bDrag)
            {
                // The item is drawn one unit left of and one unit above the touch point, so the
                // finger does not cover it while dragging, and kept within its move range around
                // its origin.
                transform.position = new Vector3(Mathf.Clamp(vTouch.x + -1f, vOrg.x + moveRangeMin.x, vOrg.x + moveRangeMax.x),
                    Mathf.Clamp(vTouch.y + 1f, vOrg.y + moveRangeMin.y, vOrg.y + moveRangeMax.y), transform.position.z);

                Vector3 pos = transform.position;

                RoomSceneUI.Instance.orderPositionCheck.gameObject.SetActive(true);

                // The check indicator is placed 1.11 half-widths to the left of the item.
                // Subtracting half the screen size turns the screen point into an offset from the
                // screen centre, which is what localPosition receives.
                float offsetX = this.spriteRenderer.sprite.bounds.size.x * 0.5f * 1.11f;

                Vector3 uiPos = Camera.main.WorldToScreenPoint(pos - new Vector3(offsetX, 0f, 0f)) - new Vector3((float)Screen.width, (float)Screen.height, 0f) * 0.5f;
                uiPos.z = 0f;
                RoomSceneUI.Instance.orderPositionCheck.transform.localPosition = uiPos;

                pos.z = 0f;
                float distance = (GetOriginPosition() - pos).magnitude;

                // Half a percent of the screen height. For a screen 1080 pixels high this gives
                // 5.4; distance is capped at that, and barValue runs from 0 when far from the
                // origin up to 5.4 exactly on it.
                float tolerance = Screen.height * 0.5f * 0.01f;

                if (distance > tolerance)
                    distance = tolerance;

                float barValue = tolerance - distance;

                if (decorUIDrag)
                {
                    decorUIDrag.orderPositionCheck.SetBarValue(barValue, tolerance);
                    RoomSceneUI.Instance.orderPositionCheck.SetBarValue(barValue, tolerance);

                    SoundManager.Instance.PositioningSound(barValue / tolerance);

                    // A ratio above 0.9 means distance is under a tenth of the tolerance, for
                    // example under 0.54 at 1080 pixels high. Only then is the room UI's safe
                    // marker shown. The drag widget's own safe marker is hidden in both cases.
                    if ((barValue / tolerance) > 0.9f)
                    {
                        decorUIDrag.orderPositionCheckSafe.SetActive(false);
                        RoomSceneUI.Instance.orderPositionCheckSafe.SetActive(true);
                    } else {
                        decorUIDrag.orderPositionCheckSafe.SetActive(false);
                        RoomSceneUI.Instance.orderPositionCheckSafe.SetActive(false);
                    }
                }
            }

        } else if (moveType == MoveType.MOVEABLE_ALL)
            {
                if (bDrag)
                {
                    // Same one-left, one-up offset as the range mode, but with no range clamp.
                    Vector3 targetPos = new Vector3(vTouch.x + -1f, vTouch.y + 1f, transform.position.z);
                    Vector2 screenPos = Camera.main.WorldToViewportPoint(targetPos);

                    // The move is refused when the offset target would fall within 1% of the left
                    // or right edge of the viewport or within 2.5% of the top or bottom. The item
                    // then stays where it last was.
                    if (screenPos.x < 0.010f || screenPos.x > 0.990f || screenPos.y < 0.025f || screenPos.y > 0.975f)
                    {
                        // do nothing
                    } else
                    {
                        transform.position = new Vector3(vTouch.x + -1f, vTouch.y + 1f, transform.position.z);
                    }

                    

                    Vector3 pos = transform.position;

                    RoomSceneUI.Instance.orderPositionCheck.gameObject.SetActive(true);

                    // This branch and the base branch size the indicator offset from the
                    // renderer's world bounds, while the range branch uses the sprite's local
                    // bounds.
                    float offsetX = this.spriteRenderer.bounds.size.x * 0.5f * 1.11f;

                    Vector3 uiPos = Camera.main.WorldToScreenPoint(pos - new Vector3(offsetX, 0f, 0f)) - new Vector3((float)Screen.width, (float)Screen.height, 0f) * 0.5f;
                    uiPos.z = 0f;
                    RoomSceneUI.Instance.orderPositionCheck.transform.localPosition = uiPos;

                    pos.z = 0f;
                    float distance = (GetOriginPosition() - pos).magnitude;

                    float tolerance = Screen.height * 0.5f * 0.01f;

                    if (distance > tolerance)
                        distance = tolerance;

                    float barValue = tolerance - distance;

                    if (decorUIDrag != null)
                    {
                        decorUIDrag.orderPositionCheck.SetBarValue(barValue, tolerance);
                        RoomSceneUI.Instance.orderPositionCheck.SetBarValue(barValue, tolerance);

                        SoundManager.Instance.PositioningSound(barValue / tolerance);

                        if ((barValue / tolerance) > 0.9f)
                        {
                        decorUIDrag.orderPositionCheckSafe.SetActive(false);
                            RoomSceneUI.Instance.orderPositionCheckSafe.SetActive(true);
                        } else {
                        decorUIDrag.orderPositionCheckSafe.SetActive(false);
                            RoomSceneUI.Instance.orderPositionCheckSafe.SetActive(false);
                        }
                    }
                }

            } else if (moveType == MoveType.MOVEABLE_BASE)
            {
            if (bDrag)
            {
                // The four collider edge points are placed around the pointer, not around the
                // current position, so the item moves straight onto the touch with no offset.
                Vector2 left = vTouch + new Vector2(fOffsetLeft, 0f);
                Vector2 right = vTouch + new Vector2(fOffsetRight, 0f);
                Vector2 top = vTouch + new Vector2(0f, fOffsetTop);
                Vector2 bottom = vTouch + new Vector2(0f, fOffsetBottom);

                // Only the first base collider that contains all four points is used. If none
                // does, the item stays where it was and only the indicator below is refreshed.
                foreach (Collider2D baseCollider in baseColliders)
                {
                    if (baseCollider.OverlapPoint(left) && baseCollider.OverlapPoint(right) && baseCollider.OverlapPoint(top) && baseCollider.OverlapPoint(bottom))
                    {
                        transform.position = new Vector3(vTouch.x, vTouch.y, transform.position.z);

                        // The flip depends on the wall tag and on IsLeftSide. A left-side item is
                        // mirrored on the right wall and drawn unmirrored on the left wall; a
                        // right-side item is the reverse. Other tags leave the flip as it is.
                        if (baseCollider.tag == "RightWall")
                        {
                            if (IsLeftSide)
                            {
                                spriteRenderer.flipX = true;
                            } else
                            {
                                spriteRenderer.flipX = false;
                            }
                        } else if (baseCollider.tag == "LeftWall")
                        {
                            if (IsLeftSide)
                            {
                                spriteRenderer.flipX = false;
                            } else
                            {
                                spriteRenderer.flipX = true;
                            }
                        }

                        break;
                    }
                }

                Vector3 pos = transform.position;

                RoomSceneUI.Instance.orderPositionCheck.gameObject.SetActive(true);

                float offsetX = this.spriteRenderer.bounds.size.x * 0.5f * 1.11f;

                Vector3 uiPos = Camera.main.WorldToScreenPoint(pos - new Vector3(offsetX, 0f, 0f)) - new Vector3((float)Screen.width, (float)Screen.height, 0f) * 0.5f;
                uiPos.z = 0f;
                RoomSceneUI.Instance.orderPositionCheck.transform.localPosition = uiPos;

                pos.z = 0f;
                float distance = (GetOriginPosition() - pos).magnitude;

                float tolerance = Screen.height * 0.5f * 0.01f;

                if (distance > tolerance)
                    distance = tolerance;

                float barValue = tolerance - distance;

                if (decorUIDrag != null)
                {
                    decorUIDrag.orderPositionCheck.SetBarValue(barValue, tolerance);
                    RoomSceneUI.Instance.orderPositionCheck.SetBarValue(barValue, tolerance);

                    SoundManager.Instance.PositioningSound(barValue / tolerance);

                    if ((barValue / tolerance) > 0.9f)
                    {
                    decorUIDrag.orderPositionCheckSafe.SetActive(false);
                        RoomSceneUI.Instance.orderPositionCheckSafe.SetActive(true);
                    } else {
                    decorUIDrag.orderPositionCheckSafe.SetActive(false);
                        RoomSceneUI.Instance.orderPositionCheckSafe.SetActive(false);
                    }
                }
            }
            }

            // For interact items the interaction marker is visible only while a drag is in
            // progress.
            if (itemType == ItemType.INTERACT)
            {
                if (interactPointObject != null)
                {
                    interactPointObject.SetActive(bDrag);
                }
            }
    }

    // OVERRIDE
    protected virtual void LateUpdate()
    {
    }

    // OVERRIDE
    protected virtual void OnDestroy()
    {
    }

    // OVERRIDE
    protected virtual void OnDisable()
    {
    }

    // OVERRIDE
    protected virtual void OnTap()
    {
    }

    protected virtual void OnMasterTap()
    {
    }

    protected virtual void OnFollowerTap()
    {
    }

    // OVERRIDE
    protected virtual void StartDrag()
    {
        // Runs for every item type, STILL included. Only the camera lock, the outline and the
        // sound below are limited to movable items.
        HideShopBlockButton();

        if (moveType != MoveType.STILL)
        {
            // Pan and zoom are switched off so the same pointer movement does not also move the
            // camera. EndDrag restores them from the controller's defaults.
            CameraController.Instance.turnOnMove = false;
            CameraController.Instance.turnOnZoom = false;

            if (outlineTopObject) // revive
            {
                outlineTopObject.SetActive(true);
            }
            else
            {
                // copy object by code
                outlineTopObject = new GameObject();
                var rndr = outlineTopObject.AddComponent<SpriteRenderer>();
                rndr.material = outlineTopMat;
                rndr.sprite = spriteRenderer.sprite;

                rndr.sortingLayerID = spriteRenderer.sortingLayerID;

                outlineTopObject.transform.SetParent(transform, false);
                outlineTopObject.transform.localPosition = Vector3.zero;
                outlineTopObject.layer = LayerMask.NameToLayer("Item");
                outlineTopObject.AddComponent<SpriteOutliner>();
            }

            SoundManager.Instance.PlayPositioningSound();
        }

        // Asks the room manager to re-sort depth with this item as the reference. Items with
        // isKeepLayer skip this step.
        ReCalculateOrder();
    }

    // OVERRIDE
    protected virtual void EndDrag()
    {
        if (moveType != MoveType.STILL)
        {
            CameraController.Instance.turnOnMove = CameraController.Instance.defaultMove;
            CameraController.Instance.turnOnZoom = CameraController.Instance.defaultZoom;


            if (TutorialManager.Instance.IsDrag)
            {
                TutorialManager.Instance.EndDrag(transform);
            }

            // When the drag widget is present and the room UI accepts the order claim, the item
            // snaps back to its origin, becomes untouchable, and the bonus and receipt markers are
            // shown. The bonus rate uses the origin position, because GoOrg runs first.
            if (decorUIDrag != null && RoomSceneUI.Instance.CheckOrderClaim(this))
            {
                GoOrg();

            decorUIDrag.orderPositionCheckSafe.SetActive(false);
                decorUIDrag.orderPositionCheckSafe.transform.localScale = Vector3.one;
                decorUIDrag.orderBonusCheck.transform.parent.gameObject.SetActive(true);

            decorUIDrag.receiptOrderPositionCheckSafe.SetActive(true);
                decorUIDrag.receiptOrderBonusCheck.transform.parent.gameObject.SetActive(true);

                RoomSceneUI.Instance.SetPieceBarValue();
                RoomSceneUI.Instance.ShowBonusRate(this.transform.position, decorUIDrag.siblingIndex);
                SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.decorPositionPerfectSound);

            } else
            {
                var pos = transform.position;
                // Otherwise the position is held inside a box of the screen size divided by 200 in
                // each direction. For 1920 by 1080 that is x from -9.6 to 9.6 and y from -5.4 to
                // 5.4.
                Vector2 minPos = new Vector2(0 - (float)Screen.width / 200, 0 - (float)Screen.height / 200);
                Vector2 maxPos = new Vector2((float)Screen.width / 200, (float)Screen.height / 200);

                pos.x = Mathf.Clamp(pos.x, minPos.x, maxPos.x);
                pos.y = Mathf.Clamp(pos.y, minPos.y, maxPos.y);

                transform.position = pos;

                SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.decorPositionSound);
            }

            SoundManager.Instance.StopPositioningSound();

            RoomSceneUI.Instance.orderPositionCheck.gameObject.SetActive(false);
            RoomSceneUI.Instance.orderPositionCheckSafe.SetActive(false);


            if (outlineTopObject)
            {
                outlineTopObject.SetActive(false);
            }
        }
    }

    // OVERRIDE
    protected virtual void ChangeSprite(Sprite sprite)
    {
        // A null sprite keeps the current sprite but still rebuilds the collider, which is how
        // CheckCollider refreshes the bounds after a flip.
        if (sprite != null)
        {
            spriteRenderer.sprite = sprite;
        }

        // recalculate collider bounds
        Destroy(itemCollider);
        itemCollider = gameObject.AddComponent<BoxCollider2D>();
        itemCollider.isTrigger = true;

        if (itemCollider)
        {
            fOffsetLeft = -itemCollider.bounds.extents.x + itemCollider.offset.x;
            fOffsetRight = itemCollider.bounds.extents.x + itemCollider.offset.x;
            fOffsetTop = itemCollider.bounds.extents.y + itemCollider.offset.y;
            fOffsetBottom = -itemCollider.bounds.extents.y + itemCollider.offset.y;
        }
    }

    // OVERRIDE
    public virtual void ReCalculateOrder()
    {
        if (!isKeepLayer && RoomManager.Instance)
        {
            RoomManager.Instance.ReZAllItems(this);
        }
    }

    // OVERRIDE
    public virtual void GoBottomLayer()
    {
        // The counterpart of ReCalculateOrder: it asks the room manager for the inverse depth
        // order with this item as reference.
        if (!isKeepLayer && RoomManager.Instance)
        {
            RoomManager.Instance.ReZInverseAllItems(this);
        }
    }

    // OVERRIDE
    public virtual void GoOrg()
    {
        // Restores the position and z captured in Awake. Locking touch stops OnMouseDown from
        // starting another press on this item.
        transform.position = new Vector3(vOrg.x, vOrg.y, fZOrg);

        SetNoTouch(true);
    }

    // OVERRIDE
    public virtual void StartInteract()
    {
        bInteract = true;
    }

    public virtual void EndInteract()
    {
        bInteract = false;
    }

    /// <summary>
    /// Update measures the check bar's distance against this value, so a subclass can change what
    /// counts as the target spot.
    /// </summary>
    public virtual Vector3 GetOriginPosition()
    {
        return vOrg;
    }

    // OVERRIDE
    public virtual void OnTapShopBlock()
    {
    }

    public virtual void SetNoTouch(bool value)
    {
        bNoTouch = value;
    }

    public virtual bool IsNoTouch()
    {
        return bNoTouch;
    }

    // OVERRIDE
    public virtual bool IsNotice1Active()
    {
        return false;
    }

    // OVERRIDE
    public virtual void HideNotice()
    {
    }

    // OVERRIDE
    public virtual void ShowNotice2()
    {
    }

    // OVERRIDE
    public virtual void HideNotice2()
    {
    }

    public virtual void HideShopBlockButton()
    {
    }

    public virtual void ShowShopBlockButton()
    {
    }

    public virtual void RecheckNotice()
    {
    }

    /// <summary>
    /// If the dialog was declined and the item is still not available, it is hidden; flowers are
    /// destroyed instead of only hidden.
    /// </summary>
    public virtual void OnBillboardClosed(bool confirm)
    {
        if (!confirm && !isAvailable)
        {
            gameObject.SetActive(false);

            if (itemType == ItemType.FLOWER)
            {
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Drops any preview and shows the committed level again. Level 0 restores the slot sprite and
    /// the saved window sprite. Unlike Start, level 1 here uses element 0. The collider is not
    /// rebuilt.
    /// </summary>
    public virtual void ResetItemSprite()
    {
        if (itemLevel == 0)
        {
            spriteRenderer.sprite = itemSlotSprite;
            if (windowRenderer) windowRenderer.sprite = windowTempSprite;
        }
        else if (itemLevelSprites.Length > 0)
        {
            if (itemLevel - 1 < itemLevelSprites.Length)
            {
                spriteRenderer.sprite = itemLevelSprites[itemLevel - 1].sprite;
                if (windowRenderer) windowRenderer.sprite = itemLevelSprites[itemLevel - 1].sprite2;
            } else
            {
                Debug.LogError("Can't change sprite because: itemLevel = " + itemLevel + " and itemLevelSprites.Length = " + itemLevelSprites.Length + "\n");
            }
        }
        nTempLevel = itemLevel;

        Vector3 p = spriteRenderer.sprite.bounds.size * 0.4f;
        p.y *= -1f;

        Vector2 v = new Vector2(spriteRenderer.sprite.bounds.size.x * 0.5f, spriteRenderer.sprite.bounds.size.y * 0.5f) - (spriteRenderer.sprite.pivot * 0.01f);
        p.x += v.x;
        p.y += v.y;
    }

    /// <summary>
    /// Commits the previewed level. A preview of 0 becomes level 1, so applying never leaves an
    /// item at level 0. The collider is rebuilt to fit the sprite now shown.
    /// </summary>
    public virtual void ApplySprite()
    {
        if (nTempLevel == 0) nTempLevel = 1;

        itemLevel = nTempLevel;

        // recalculate collider bounds
        Destroy(itemCollider);
        itemCollider = gameObject.AddComponent<BoxCollider2D>();
        itemCollider.isTrigger = true;

        if (itemCollider)
        {
            fOffsetLeft = -itemCollider.bounds.extents.x + itemCollider.offset.x;
            fOffsetRight = itemCollider.bounds.extents.x + itemCollider.offset.x;
            fOffsetTop = itemCollider.bounds.extents.y + itemCollider.offset.y;
            fOffsetBottom = -itemCollider.bounds.extents.y + itemCollider.offset.y;
        }

        // After the bounds check, a price above 1 stored for the committed level is set to 0. A
        // price of 0 or 1 is left as it is.
        if (itemLevel > 0 && itemLevel <= itemLevelSprites.Length)
        {
            if (itemLevelSprites[itemLevel - 1].price > 1)
            {
                itemLevelSprites[itemLevel - 1].price = 0;
            }
        }

        // Availability is set only once, so availableCallback fires the first time a level is
        // applied and not on later ones.
        if (!isAvailable)
        {
            isAvailable = true;
            availableCallback.Invoke();
        }

        if (itemType == ItemType.FLOWER)
        {
            bSkipSave = false;
        }

        // The window sprite now shown becomes the one that ResetItemSprite falls back to.
        if (windowRenderer) windowTempSprite = windowRenderer.sprite;
    }

    /// <summary>
    /// Shows the sprite for level index without committing it. Indices outside 1 to the array
    /// length are ignored and leave the current preview in place.
    /// </summary>
    public virtual void SetTempSpriteIndex(int index)
    {
        if (index > 0 && index <= itemLevelSprites.Length)
        {
            spriteRenderer.sprite = itemLevelSprites[index - 1].sprite;
            if (windowRenderer) windowRenderer.sprite = itemLevelSprites[index - 1].sprite2;
            nTempLevel = index;
        }
    }

    public virtual int GetCurrentLevel()
    {
        return itemLevel;
    }

    // OVERRIDE
    public virtual void CheckItemBehind(bool showing)
    {
        // Items that are unavailable, stored or keep their own layer never show the outline here.
        if (!isAvailable || isStored) return;

        if (isKeepLayer)
        {
            return;
        }

        if (!showing)
        {
            if (outlineTopObject)
            {
                outlineTopObject.SetActive(false);
            }
        }
        else
        {
            // Casts a ray from the item's position along negative z, 10 units long, and keeps at
            // most 10 hits.
            Ray r = new Ray(transform.position, Vector3.back);
            RaycastHit2D[] hits = new RaycastHit2D[10];
            int contacts = Physics2D.GetRayIntersectionNonAlloc(r, hits, 10f);

            if (contacts > 0)
            {
                bool bExits = false;

                // The outline is shown only if some hit collider has a larger bounds diagonal than
                // this item's collider. For example, with this item at 2.0 and a hit at 3.0 it is
                // shown; hits of equal size, such as the item's own collider, do not count.
                for (int i = 0; i < contacts; i++)
                {
                    if (itemCollider.bounds.size.magnitude < hits[i].collider.bounds.size.magnitude)
                    {
                        bExits = true;
                        break;
                    }
                }

                if (!bExits)
                {
                    return;
                }

                if (outlineTopObject)
                {
                    outlineTopObject.SetActive(true);
                }
                else
                {
                    outlineTopObject = new GameObject();
                    var rndr = outlineTopObject.AddComponent<SpriteRenderer>();
                    rndr.material = outlineTopMat;
                    rndr.sprite = spriteRenderer.sprite;

                    rndr.sortingLayerID = spriteRenderer.sortingLayerID;

                    outlineTopObject.transform.SetParent(transform, false);
                    outlineTopObject.transform.localPosition = Vector3.zero;
                    outlineTopObject.layer = LayerMask.NameToLayer("Item");
                    outlineTopObject.AddComponent<SpriteOutliner>();
                }
            }
        }
    }

    public virtual void CheckBuyButton()
    {

    }

    public virtual bool IsDragging()
    {
        return bDrag;
    }

    // OVERRIDE
    // update only item level, not itemType
    public virtual void ReloadData()
    {
        // Reapplies level sprites after loading, with the same level 1 gap as Start. Unlike Start,
        // a level 0 flower gets the slot sprite and any other type is never given a fallback.
        LoadData();

        if (itemType != ItemType.INTERACT)
        {
            if (itemLevel == 0)
            {
                ChangeSprite(itemSlotSprite);
            }
            else if (itemLevelSprites.Length > 0 && itemLevel > 1)
            {
                if (itemLevel - 1 < itemLevelSprites.Length)
                {
                    ChangeSprite(itemLevelSprites[itemLevel - 1].sprite);
                    if (windowRenderer) windowRenderer.sprite = itemLevelSprites[itemLevel - 1].sprite2;
                } else {
                    Debug.LogError("Can't change sprite because: itemLevel = " + itemLevel + " and itemLevelSprites.Length = " + itemLevelSprites.Length + "\n");
                }
            }
        }

        nTempLevel = itemLevel;
    }

    // OVERRIDE
    public virtual void LoadData()
    {
        // The record is built here from this object's name and current adsPrice. stored, adsPrice
        // and data are then read back from that record.
        RoomItemData itemData = new RoomItemData();
        itemData.itemid = name;
        itemData.adsPrice = adsPrice;

        isStored = itemData.stored;
        adsPrice = itemData.adsPrice;

        // An override decides the stored flag and parsing continues. Without one, a stored flower
        // skips parsing and saving, and returns before roomItemDataRef is set.
        if (overrideStored > -1)
        {
            isStored = overrideStored == 1;
        }
        else if (isStored && itemType == ItemType.FLOWER)
        {
            bSkipSave = true;
            return;
        }

        string json = itemData.data;

        // A parse error is swallowed. Fields are assigned in order, so a failure partway through
        // keeps the values already applied and leaves the rest unchanged.
        if (json.Length > 0) // exist Saved data
        {
            try
            {
                Debug.Log("Try to parse item data json. This is safe work.");
                ItemData jo = JsonUtility.FromJson<ItemData>(json);

                if (jo != null)
                {
                    itemLevel = jo.level;

                    transform.position = jo.position;
                    spriteRenderer.flipX = jo.flipX;

                    // Levels with no saved price keep the price they have.
                    for (int i = 0; i < itemLevelSprites.Length && i < jo.prices.Count; i++)
                    {
                        itemLevelSprites[i].price = jo.prices[i];
                    }

                    isAvailable = jo.available;
                    flowerDecorID = jo.flower;
                    isBase = jo.isBase;
                }
            }
            catch
            {
            }
        }

        roomItemDataRef = itemData;

        if (overrideStored > -1)
        {
            overrideStored = -1;
        }
    }

    // OVERRIDE
    public virtual void SaveData()
    {
        // Returns before touching roomItemDataRef, so a skipped item keeps whatever record it had.
        if (bSkipSave) return;

        string json = "";

        // An unavailable item saves an empty data string while still recording stored and
        // adsPrice.
        if (isAvailable)
        {
            ItemData jo = new ItemData();
            jo.level = itemLevel;
            jo.flipX = spriteRenderer.flipX;
            jo.position = transform.position;
            // Coordinates are rounded to three decimals, for example 1.23456 becomes 1.235.
            jo.position.x = (float)Math.Round(jo.position.x, 3);
            jo.position.y = (float)Math.Round(jo.position.y, 3);
            jo.position.z = (float)Math.Round(jo.position.z, 3);
            jo.available = isAvailable;
            jo.flower = flowerDecorID;
            jo.isBase = isBase;
            jo.isFollowBase = isFollowBase;

            jo.mainName = spriteRenderer.sprite.name;

            // While a decor preview is showing (nTempLevel differs from itemLevel), the committed
            // level's sprite name is saved instead of the preview's.
            if (itemType == ItemType.DECOR && nTempLevel != itemLevel)
            {
                jo.mainName = itemLevelSprites[itemLevel - 1].sprite.name;
            }

            if (windowRenderer) jo.windowName = windowRenderer.sprite.name;
        
            for (int i = 0; i < itemLevelSprites.Length; i++)
            {
                jo.prices.Add(itemLevelSprites[i].price);
            }

            json=JsonUtility.ToJson(jo);
        }

        // The existing record is updated in place. If there is none, a new one keyed by this
        // object's name is created and kept.
        if (roomItemDataRef != null)
        {
            roomItemDataRef.data = json;
            roomItemDataRef.stored = isStored;
            roomItemDataRef.adsPrice = adsPrice;
        } else
        {
            roomItemDataRef = new RoomItemData();
            roomItemDataRef.itemid = name;
            roomItemDataRef.data = json;
            roomItemDataRef.stored = isStored;
            roomItemDataRef.adsPrice = adsPrice;
        }
    }

    public virtual void RemoveData()
    {
    }

    /// <summary>
    /// The input "(1.5,2,0)", for instance, gives parts "1.5", "2" and "0", which become the vector
    /// (1.5, 2, 0).
    /// </summary>
    protected Vector3 GetVector3(string rString)
    {
        // The string is expected as "(x,y,z)": the first and last characters are dropped, then the
        // rest is split on commas. The numbers are read in the invariant culture.
        string[] parts = rString.Substring(1, rString.Length -2).Split(',');
        float x = float.Parse(parts[0], CultureInfo.InvariantCulture);
        float y = float.Parse(parts[1], CultureInfo.InvariantCulture);
        float z = float.Parse(parts[2], CultureInfo.InvariantCulture);
        return new Vector3(x, y, z);
    }

    /// <summary>
    /// True only when every bit of type is set in baseType. With a combined argument, every one of
    /// its bits must be present.
    /// </summary>
    public virtual bool HasBase(Base.BaseType type)
    {
        return (baseType & type) == type;
    }

    /// <summary>
    /// AddBase sets the bits and RemoveBase clears them. The collider lists filled in Start are not
    /// rebuilt by either.
    /// </summary>
    public virtual void AddBase(Base.BaseType type)
    {
        baseType |= type;
    }

    public virtual void RemoveBase(Base.BaseType type)
    {
        baseType &= ~type;
    }

    /// <summary>
    /// True only if every flag in target is set. For example, Floor|Bed needs both bits.
    /// </summary>
    public virtual bool HasTargetTag(TargetTag target)
    {
        return ((targetTag & target) == target);
    }

    private void OnMouseDown()
    {
        // A refused press clears bPress, so the drag, up and tap callbacks that follow do nothing.
        if (bNoTouch)
        {
            bPress = false;
            return;
        }

        if (IsPointerOverUIObject())
        {
            bPress = false;
            return;
        }

        if (ReceiptPopup.Instance.IsShowing())
        {
            bPress = false;
            return;
        }

        bPress = true;
        bDrag = false;
        bNoDrag = false;

        // A non-negative timer marks a press in progress for OnMouseDrag.
        timer = Time.realtimeSinceStartup;

        vTouch = Camera.main.ScreenToWorldPoint(Input.mousePosition);
    }

    private void OnMouseDrag()
    {
        if (!bPress)
        {
            return;
        }

        if (timer < 0f) return;

        if (bNoDrag)
        {
            return;
        }

        // The drag begins only after the pointer moves at least 0.1 world units (a squared
        // distance of 0.01) from the press. If the pointer has already left the collider by then,
        // the press is marked as no-drag instead.
        if (!bDrag)
        {
            // Store old position
            vLastPos = transform.position;

            Vector2 touchPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            if ((touchPos - vTouch).sqrMagnitude < 0.01f)
            {
                return;
            }

            if (!itemCollider.OverlapPoint(touchPos))
            {
                bNoDrag = true;
                return;
            }

            // The flip before the drag is kept so CheckCollider can tell whether a wall switch
            // mirrored the item.
            bPrevFlipX = spriteRenderer.flipX;

            StartDrag();
        }

        bDrag = true;

        vTouch = Camera.main.ScreenToWorldPoint(Input.mousePosition);
    }

    private void OnMouseUp()
    {
        if (!bPress)
        {
            return;
        }

        // A release without a drag returns here and leaves bPress set, so OnMouseUpAsButton can
        // still treat it as a tap. After a drag, whichever release callback runs first clears
        // bPress, so EndDrag runs only once.
        if (!bDrag)
        {
            return;
        }

        bDrag = false;
        bPress = false;
        timer = -1f;

        if (bNoDrag)
        {
            return;
        }

        EndDrag();
    }

    private void OnMouseUpAsButton()
    {
        if (!bPress)
        {
            return;
        }

        // A release over the collider with no drag counts as a tap, unless the pointer had left
        // the collider before the drag threshold.
        if (!bDrag)
        {
            bPress = false;
            timer = -1f;

            if (bNoDrag)
            {
                return;
            }

            OnTap();
            return;
        }

        bDrag = false;
        bPress = false;
        timer = -1f;

        if (bNoDrag)
        {
            return;
        }

        EndDrag();
    }

    /// <summary>
    /// Always returns false, so this check in OnMouseDown never refuses a press.
    /// </summary>
    private bool IsPointerOverUIObject()
    {
        return false;
    }

    private void CheckCollider()
    {
        // Reads up to 10 overlapping colliders, triggers included. If any is tagged Item, the item
        // returns to the position stored when the drag started.
        Collider2D[] overlaps = new Collider2D[10];

        ContactFilter2D filter = new ContactFilter2D();
        filter.useTriggers = true;
        itemCollider.OverlapCollider(filter, overlaps);

        for (int i = 0; i < overlaps.Length; i++)
        {
            if (overlaps[i])
            {
                if (overlaps[i].tag == "Item")
                {
                    transform.position = vLastPos;
                    break;
                }
            }
        }

        if (spriteRenderer.flipX != bPrevFlipX)
        {
            ChangeSprite(null);
        }
    }

    /// <summary>
    /// Each click also moves the tutorial on: it records a checkpoint when one is pending, and
    /// otherwise advances a step unless the tutorial is waiting for a drag.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        OnTap();

        if (!TutorialManager.Instance.IsDone)
        {
            if (TutorialManager.Instance.IsCheckpoint)
            {
                TutorialManager.Instance.CheckPoint(transform);
            }
            else if (!TutorialManager.Instance.IsDrag)
            {
                StartCoroutine(TutorialManager.Instance.NextStep(transform, false, false, 0));
            }
        }
    }

    /// <summary>
    /// The EventSystem path sets bDrag directly and has no movement threshold or collider check,
    /// unlike OnMouseDrag.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (moveType == MoveType.STILL)
        {
            return;
        }

        bDrag = true;

        StartDrag();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (moveType == MoveType.STILL)
        {
            return;
        }

        bDrag = true;

        // The pointer position is read from Input.mousePosition, not from eventData.
        vTouch = Camera.main.ScreenToWorldPoint(Input.mousePosition);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (moveType == MoveType.STILL)
        {
            return;
        }

        bDrag = false;
        
        EndDrag();
    }

    /// <summary>
    /// Drops the item at the pointer's world position and keeps its z. No clamping, ordering or
    /// sound happens here.
    /// </summary>
    public void OnUIEndDrag(PointerEventData eventData)
    {
        Vector2 touchPos = Camera.main.ScreenToWorldPoint(eventData.position);
        transform.position = new Vector3(touchPos.x, touchPos.y, transform.position.z);
    }

    /// <summary>
    /// Draws the move-range rectangle around the current position. At edit time that is the
    /// position Awake later stores in vOrg.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.position + new Vector3(moveRangeMin.x, moveRangeMin.y, 0f), transform.position + new Vector3(moveRangeMin.x, moveRangeMax.y, 0f));
        Gizmos.DrawLine(transform.position + new Vector3(moveRangeMax.x, moveRangeMin.y, 0f), transform.position + new Vector3(moveRangeMax.x, moveRangeMax.y, 0f));
        Gizmos.DrawLine(transform.position + new Vector3(moveRangeMin.x, moveRangeMin.y, 0f), transform.position + new Vector3(moveRangeMax.x, moveRangeMin.y, 0f));
        Gizmos.DrawLine(transform.position + new Vector3(moveRangeMin.x, moveRangeMax.y, 0f), transform.position + new Vector3(moveRangeMax.x, moveRangeMax.y, 0f));
    }
}
