/*
 * Runs the room-decorating scene for one factory order. OnEnable finds the player's selected order
 * and instantiates its room prefab. Start then sizes the main camera, fills the order and
 * ReceiptPopup task rows, hides the order's items behind draggable list icons, and picks three
 * random trash items. As items are dropped (CheckOrderClaim) or trash is cleared
 * (CheckOrderTrash), task rows turn white, the bonus bars refresh, and the claim button is enabled
 * once every decor task counts. ClaimOrder reads those same markers to set the bonus rate, pays
 * out, removes the order and loads the factory scene three seconds later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.U2D;
using UnityEngine.UI;

/// <summary>
/// OnEnable must run before Start, because it sets factoryOrderData and room, and Start and every
/// later method read them.
/// </summary>
public class RoomSceneUI : MonoBehaviour
{
    /// <summary>
    /// Holds the first instance that reached Awake. Its own OnDestroy resets this to null.
    /// </summary>
    public static RoomSceneUI Instance
    {
        get
        {
            return _instance;
        }
    }

    private void Awake()
    {
        // A second copy destroys itself. bSkipDestroy makes its OnDestroy return early, so it
        // neither clears the surviving copy's _instance nor touches the tracking service.
        if (_instance != null && _instance != this)
        {
            bSkipDestroy = true;
            Destroy(gameObject);
        }
        else
            _instance = this;
    }

    private void OnEnable()
    {
        Debug.Log("RoomSceneUI OnEnable Begin");

        // The selected order must be in factoryOrderDatas. If no id matches, factoryOrderData
        // keeps its earlier value, which is null on first enable, and roomName is then read from
        // it below.
        for (var i = 0; i < ServiceCenter.Instance.playerData.factoryOrderDatas.Count; i++)
        {
            var order = ServiceCenter.Instance.playerData.factoryOrderDatas[i];
            if (ServiceCenter.Instance.playerData.currentSelectOrder == order.id)
            {
                factoryOrderData = order;
                break;
            }
        }
        
        // The prefab path comes from the order's roomName. If no prefab loads, room stays null and
        // Start skips all item, trash and window setup.
        var roomPrefab = Resources.Load<GameObject>("Prefabs/Room/"+factoryOrderData.roomName);
        if (roomPrefab)
        {
            // Instantiate adds a "(Clone)" suffix to the name. Copying the prefab name back
            // removes it.
            room = Instantiate(roomPrefab);
            room.name = roomPrefab.name;                
        }
        
        fCanvasScale = GetComponent<Canvas>().transform.localScale.x;
        // The tutorial camera is passed on only when a TutorialManager exists.
        if (TutorialManager.Instance)
            TutorialManager.Instance.tutorialCamera = tutorialCamera;

        Debug.Log("RoomSceneUI OnEnable End");
    }

    private void Start()
    {
        // The main camera's viewport is the area left of the right panel and above the bottom
        // panel. Example: a 1920x1080 canvas, a 400-wide right panel and a 200-tall bottom panel
        // give width (1920-400)/1920 ≈ 0.79 and height (1080-200)/1080 ≈ 0.81, with the rect
        // starting at y ≈ 0.19, so the camera draws into the top-left region.
        var canvasSizeDelta = GetComponent<Canvas>().transform.GetComponent<RectTransform>().sizeDelta;
        var mainCamWidthRatio = (canvasSizeDelta.x - rightTransform.sizeDelta.x) /
                               canvasSizeDelta.x;
        var mainCamHeightRatio = (canvasSizeDelta.y - bottomTransform.sizeDelta.y) /
                                canvasSizeDelta.y;
        mainCamera.rect = new Rect(
            0,
            1 - mainCamHeightRatio,
            mainCamWidthRatio,
            mainCamHeightRatio
        );
        
        // This first fill covers the initial values. The same two methods are registered below
        // with the tracking service for gold and houseValue, and OnDestroy removes them again.
        UpdateInfo();
        UpdateHouseValue();

        // The avatar download runs as a coroutine, so Start does not wait for it.
        StartCoroutine(GetAvatar());

        trackingService = ServiceCenter.Instance.GetService<TrackingService>();
        trackingService.AddTracking(ServiceCenter.Instance.playerData.gold, UpdateInfo);
        trackingService.AddTracking(ServiceCenter.Instance.playerData.houseValue, UpdateHouseValue);

        // customerId is 1-based: customer 1 reads customerInfos[0]. An id of 0, or one past the
        // list, is out of range.
        orderAvatar.sprite = customerDataScriptable.customerInfos[factoryOrderData.customerId - 1].avatar;
        // The base and total texts start out equal. CheckOrderClaim later raises the totals by 5%
        // when every task item sits at its origin.
        orderGoldText.text = template.ParseToString(factoryOrderData.coin);
        orderHousevalueText.text = factoryOrderData.houseValue.ToString();
        orderGoldTotalText.text = template.ParseToString(factoryOrderData.coin);
        orderHousevalueTotalText.text = factoryOrderData.houseValue.ToString();

        // Each slot with a task is shown gray, the mark of an unfinished task; CheckOrderClaim
        // turns it white. Slots past the task count are hidden, here and in ReceiptPopup. Example:
        // 5 slots and 3 tasks show slots 0–2 and hide 3–4.
        for (int i = 0; i < orderTasks.Length; i++)
        {
            if (i < factoryOrderData.factoryOrderTaskDatas.Count)
            {
                //setup for order task 
                orderTasks[i].SetActive(true);

                var orderBG = orderTasks[i].transform.Find("bg");
                orderBG.GetComponent<Image>().color = Color.gray;
                orderBG.Find("Image").GetComponent<Image>().color = Color.gray;
                // The icon is built from the task's itemId through GetDecorSprite, while the room
                // item is matched further down by itemRealId.
                orderBG.Find("Image").GetComponent<Image>().sprite =
                    GetDecorSprite(factoryOrderData.factoryOrderTaskDatas[i].itemId);
                orderBG.Find("Image").GetComponent<NativeSizeScale>().SetNativeSize();
                orderBG.Find("FinishCheck").gameObject.SetActive(false);

                // ReceiptPopup may have fewer decor rows than orderTasks. The bounds check leaves
                // the extra tasks out of the receipt.
                if (i < ReceiptPopup.Instance.decorTasks.Length)
                {
                    ReceiptPopup.Instance.decorTasks[i].gameObject.SetActive(true);
                    var rbg = ReceiptPopup.Instance.decorTasks[i].Find("bg");
                    rbg.GetComponent<Image>().color = Color.gray;
                    rbg.Find("Image").GetComponent<Image>().color = Color.gray;
                    rbg.Find("Image").GetComponent<Image>().sprite =
                        GetDecorSprite(factoryOrderData.factoryOrderTaskDatas[i].itemId);
                    rbg.Find("Image").GetComponent<NativeSizeScale>().SetNativeSize();
                    rbg.Find("FinishCheck").gameObject.SetActive(false);
                }
            }
            else
            {
                orderTasks[i].SetActive(false);
                if (i < ReceiptPopup.Instance.decorTasks.Length)
                {
                    ReceiptPopup.Instance.decorTasks[i].gameObject.SetActive(false);
                }
            }
        }

        // The button only opens the receipt; the payout happens in ClaimOrder. The button disables
        // itself so the receipt is not opened twice, and CheckOrderClaim can enable it again.
        orderClaimButton.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
            if(!TutorialManager.Instance.IsDone)
                ServiceCenter.Instance.AnalyticTracking(Step.TUTORIALTRACKINGEVENTS.Tutorial2_11);

            ReceiptPopup.Instance.ShowPopup();
            orderClaimButton.interactable = false;
        });
        // The button stays off until CheckOrderClaim finds that every task counts.
        orderClaimButton.interactable = false;

        if (room != null)
        {
            // These are lists rather than arrays so that a matched item can be removed. A later
            // task with the same name then matches the next item of that name instead of the same
            // one.
            var decorItems = room.GetComponentsInChildren<DecorItem>(true).ToList();
            var pieceItems = room.GetComponentsInChildren<PieceItem>(true).ToList();

            // Every decor and piece item is first shown, unlocked at level theme + 1 and made
            // untouchable. The loop below then hides the task items and makes them touchable
            // again.
            foreach (var decorItem in decorItems)
            {
                decorItem.itemLevel = factoryOrderData.theme + 1;
                decorItem.isAvailable = true;
                decorItem.SetNoTouch(true);
                decorItem.gameObject.SetActive(true);
            }

            foreach (var pieceItem in pieceItems)
            {
                pieceItem.itemLevel = factoryOrderData.theme + 1;
                pieceItem.isAvailable = true;
                pieceItem.SetNoTouch(true);
                pieceItem.gameObject.SetActive(true);
            }

            for (int i = 0; i < factoryOrderData.factoryOrderTaskDatas.Count; i++)
            {
                var itemName = factoryOrderData.factoryOrderTaskDatas[i].itemRealId;
                // Names starting with "Decor_" are searched among DecorItems, and any other name
                // among PieceItems. Only the first remaining item with exactly that name is taken.
                // A task with no matching item gets no list icon.
                if (itemName.StartsWith("Decor_"))
                {
                    foreach (var decorItem in decorItems)
                    {
                        if (itemName == decorItem.name)
                        {
                            decorItem.SetNoTouch(false);
                            decorItem.gameObject.SetActive(false);
                            // The task index i tells the new list icon which order markers
                            // (position check, safe flag, bonus check) belong to it.
                            AddDecorItemToList(decorItem, i, factoryOrderData.theme);
                            // Removing from the list inside foreach works only because the loop
                            // breaks right after.
                            decorItems.Remove(decorItem);
                            break;
                        }
                    }
                }
                else
                {
                    foreach (var pieceItem in pieceItems)
                    {
                        if (itemName == pieceItem.name)
                        {
                            pieceItem.SetNoTouch(false);
                            pieceItem.gameObject.SetActive(false);
                            AddDecorItemToList(pieceItem, i, factoryOrderData.theme);
                            pieceItems.Remove(pieceItem);
                            break;
                        }
                    }
                }
            }

            // All trash is shuffled by random sort keys and the first three are kept. With fewer
            // than three trash items, fewer slots are filled. Trash that is not picked keeps the
            // active state it has in the prefab.
            var trashArray = room.GetComponentsInChildren<TrashItem>(true);
            System.Random rnd = new System.Random();
            var result = trashArray.OrderBy(arg => rnd.Next()).Take(3);
            var trashIndex = 0;
            foreach (var item in result)
            {
                item.isAvailable = true;
                item.gameObject.SetActive(true);
                // indexInList links the trash item to its trashTasks slot, and CheckOrderTrash
                // reads it. The code assumes trashTasks and ReceiptPopup.trashTasks each have at
                // least three entries.
                item.indexInList = trashIndex;

                var taskItem = trashTasks[trashIndex].transform;

                taskItem.Find("bg").GetComponent<Image>().color = Color.gray;
                taskItem.Find("bg/Image").GetComponent<Image>().color = Color.gray;
                taskItem.Find("bg/Image").GetComponent<Image>().sprite = item.GetSpriteRenderer().sprite;
                taskItem.Find("bg/Image").GetComponent<NativeSizeScale>().SetNativeSize();
                taskItem.Find("BonusCheck").gameObject.SetActive(false);

                var receiptTaskItem = ReceiptPopup.Instance.trashTasks[trashIndex].transform;
                
                receiptTaskItem.Find("bg").GetComponent<Image>().color = Color.gray;
                receiptTaskItem.Find("bg/Image").GetComponent<Image>().color = Color.gray;
                receiptTaskItem.Find("bg/Image").GetComponent<Image>().sprite = item.GetSpriteRenderer().sprite;
                receiptTaskItem.Find("bg/Image").GetComponent<NativeSizeScale>().SetNativeSize();
                receiptTaskItem.Find("BonusCheck").gameObject.SetActive(false);
                trashIndex++;
            }

            // Only direct children of the room are scanned. A child named "Extra..." must have a
            // Window child; for other children, Window is used only if present. Map 2 and map 3
            // get their materials, and any other map keeps the prefab's material.
            for (int i = 0; i < room.transform.childCount; i++)
            {
                var child = room.transform.GetChild(i);
                if (child.name.StartsWith("Extra"))
                {
                    if (factoryOrderData.map == 2)
                    {
                        child.Find("Window").GetComponent<SpriteRenderer>().material = map2Mat;
                    }
                    else if (factoryOrderData.map == 3)
                    {
                        child.Find("Window").GetComponent<SpriteRenderer>().material = map3Mat;
                    }
                }
                else
                {
                    if (child.childCount > 0)
                    {
                        var window = child.Find("Window");
                        if (window != null)
                        {
                            if (factoryOrderData.map == 2)
                            {
                                window.GetComponent<SpriteRenderer>().material = map2Mat;
                            }
                            else if (factoryOrderData.map == 3)
                            {
                                window.GetComponent<SpriteRenderer>().material = map3Mat;
                            }
                        }
                    }
                }
            }
        }

        // This is set even when room is null, so it only tells that Start got past item setup.
        IsFinishLoadItem = true;
        
        // The bars start from the marker states set up above, so both usually begin at zero.
        SetPieceBarValue();
        SetTrashBarValue();

        decorView.gameObject.SetActive(true);
        flowerView.gameObject.SetActive(false);
        pieceView.gameObject.SetActive(false);
    }

    private void Update()
    {
    }

    /// <summary>
    /// Only the registered instance undoes its tracking here. The duplicate from Awake returns
    /// early.
    /// </summary>
    private void OnDestroy()
    {
        if (bSkipDestroy)
            return;
        _instance = null;
        trackingService.RemoveTracking(ServiceCenter.Instance.playerData.gold, UpdateInfo);
        trackingService.RemoveTracking(ServiceCenter.Instance.playerData.houseValue, UpdateHouseValue);
    }

    /// <summary>
    /// Runs after the receipt step. Each unfinished task takes its material cost from the player's
    /// stock, position by position, and finished tasks cost nothing. The order's values are read
    /// before the order is removed near the end.
    /// </summary>
    public void ClaimOrder()
    {
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.claimOrderSound);

        for (int i = 0; i < factoryOrderData.factoryOrderTaskDatas.Count; i++)
        {
            var taskData = factoryOrderData.factoryOrderTaskDatas[i];

            if (taskData.finished == false)
            {
                var materials = taskData.materials;

                for (int materialIndex = 0; materialIndex < materials.Length; materialIndex++)
                {
                    if (materials[materialIndex] > 0)
                        ServiceCenter.Instance.playerData.material.materials[materialIndex] -= materials[materialIndex];
                }
            }
        }

        ServiceCenter.Instance.playerData.totalOrderFinish++;
        ServiceCenter.Instance.playerData.currentInListOrder = -1;

        // Fame rises only while fameCount / 10 (integer division) is at most prestigeCount.
        // Example: with prestige 1, fame 19 gives 1 ≤ 1 and rises to 20; at 20, 2 > 1, so it stays
        // at 20.
        if (ServiceCenter.Instance.playerData.fameCount / 10 <= ServiceCenter.Instance.playerData.prestigeCount)
            ServiceCenter.Instance.playerData.fameCount++;

        ServiceCenter.Instance.playerData.currentMapOrder++;
        ServiceCenter.Instance.playerData.isViewOrder = false;

        // The rate starts at 1. Each active position-safe marker adds decorTaskBonus percent, and
        // each visible trash BonusCheck adds trashTaskBonus percent. Example with the field
        // defaults: 3 decor and 2 trash give 1 + 0.03 + 0.01 = 1.04, so an order worth 1000 coin
        // pays 1000 × 1.04. Gems are cut to an int.
        var bonusRate = 1f;

        var decorCount = 0;
        for (int i = 0; i < orderPositionCheckSafes.Length; i++)
        {
            if (orderPositionCheckSafes[i].activeInHierarchy)
                decorCount++;
        }

        var trashCount = 0;
        for (int i = 0; i < trashTasks.Length; i++)
        {
            if (trashTasks[i].transform.Find("BonusCheck").gameObject.activeInHierarchy)
                trashCount++;
        }

        var decorBonus = decorCount * decorTaskBonus * 0.01f;
        var trashBonus = trashCount * trashTaskBonus * 0.01f;
        bonusRate += decorBonus + trashBonus;
        ServiceCenter.Instance.playerData.gold.value += factoryOrderData.coin * bonusRate;
        ServiceCenter.Instance.playerData.gem.value += (int)(factoryOrderData.gem * bonusRate);

        // An empty booster id means no booster reward. The first definition with a matching id is
        // copied into haveBoosters, with its end time stored as text (local DateTime in the
        // current culture format) and its length in seconds. An id with no definition adds
        // nothing.
        if (factoryOrderData.booster.Length > 0)
        {
            var time = DateTime.Now;
            for (var i = 0; i < boosterScriptable.boosters.Count; i++)
            {
                var b = boosterScriptable.boosters[i];
                if (b.id == factoryOrderData.booster)
                {
                    var newB = new BoosterData();
                    newB.directUse = b.directUse;
                    newB.id = b.id;
                    var finishTime = time.AddSeconds(b.time);
                    newB.timeRemaining = finishTime.ToString();
                    newB.dRemainingSeconds = b.time;
                    newB.x = b.x;
                    ServiceCenter.Instance.playerData.haveBoosters.Add(newB);
                    break;
                }
            }
        }

        // The order is removed by reference. factoryOrderData itself still points at it for the
        // rest of this scene.
        ServiceCenter.Instance.playerData.factoryOrderDatas.Remove(factoryOrderData);

        orderFinishFx.Play();

        // Only the first DeliverSpecialOrder achievement is counted up.
        for (int i = 0; i < ServiceCenter.Instance.playerData.achievements.Count; i++)
        {
            var achievement = ServiceCenter.Instance.playerData.achievements[i];
            if (achievement.id == Achievement.AchievementType.DeliverSpecialOrder.ToString())
            {
                achievement.count++;
                break;
            }
        }

        // currentMapOrder was already increased above. Example: 4 before the claim gives
        // "SpecialOrder_5_Completed".
        var key = "SpecialOrder_" + (ServiceCenter.Instance.playerData.currentMapOrder) + "_Completed";
        ServiceCenter.Instance.AnalyticTracking(key);

        // The three-second wait in UIBeforeLoadScene leaves time for orderFinishFx before the
        // scene changes.
        StartCoroutine(UIBeforeLoadScene());
    }

    private void UpdateInfo()
    {
        // A null result from ParseToString becomes an empty text.
        goldText.text = template.ParseToString(ServiceCenter.Instance.playerData.gold.value)??"";
        playerNameText.text = ServiceCenter.Instance.playerData.playerName;
    }

    private void UpdateHouseValue()
    {
        playerLevelText.text = ServiceCenter.Instance.GetCurrentHouseValueLevel().ToString();
        playerExpText.text = ServiceCenter.Instance.playerData.houseValue.value + "/" +
                             ServiceCenter.Instance.GetCurrentMaxHouseValue();
        // Killing the running fill tween first stops overlapping tweens when updates come quickly.
        // The new fill eases to the progress value over one second.
        playerExpBarImage.DOKill();
        playerExpBarImage.DOFillAmount(
            ServiceCenter.Instance.GetHouseValueProgress(ServiceCenter.Instance.playerData.houseValue.value), 1);
    }

    public FactoryOrderData GetCurrentFactoryOrderData()
    {
        return factoryOrderData;
    }

    /// <summary>
    /// This counts pieces that are both available and stored, which are the ones in the player's
    /// piece list.
    /// </summary>
    public void UpdatePieceNumer()
    {
        var total = 0;
        var pieceItems = room.GetComponentsInChildren<PieceItem>(true);
        foreach (var pieceItem in pieceItems)
        {
            if (pieceItem.isAvailable && pieceItem.isStored)
            {
                total++;
            }
        }

        pieceNumberText.text = total.ToString();
    }
    
    /// <summary>
    /// Every call hides both the shop notice and the decor tab notice. ShowDecorView calls this
    /// each time the decor view opens.
    /// </summary>
    public void UpdateDecorNumber()
    {
        var decorItems = room.GetComponentsInChildren<DecorItem>(true);

        shopButtonNotice.SetActive(false);
        decorTabNotice.SetActive(false);
        
        foreach (var decorItem in decorItems)
        {
            var max = 1;
            var total = 0;
            if (decorItem.isAvailable)
                total = 1;

            if (decorItem.followItems != null)
            {
                for (int i = 0; i < decorItem.followItems.Length; i++)
                {
                    if (decorItem.followItems[i] != null && decorItem.followItems[i].isAvailable)
                    {
                        total++;
                    }
                }

                max += decorItem.followItems.Length;
            }
        }
    }

    /// <summary>
    /// Acts only while the panel sits below its anchor (negative y). If the decor tab is already
    /// on, the decor view opens directly. Otherwise a synthetic pointer click is sent to the tab,
    /// so the Toggle switches through its normal click handling.
    /// </summary>
    public void ShowPanel()
    {
        if (decorPanel.anchoredPosition.y < 0)
        {
            var decorTog = decorPanel.transform.Find("DecorTab").gameObject;
            if (decorTog.GetComponent<Toggle>().isOn)
            {
                ShowDecorView();
            }
            else
            {
                PointerEventData pointerEventData =
                    new PointerEventData(EventSystem.current);
                ExecuteEvents.Execute(decorTog, pointerEventData,
                    ExecuteEvents.pointerClickHandler);
            }
        }
    }

    /// <summary>
    /// Works like ShowPanel but without the position check, so it acts wherever the panel is.
    /// </summary>
    public void ShowUpPanel()
    {
        var decorTog = decorPanel.transform.Find("DecorTab").gameObject;
        if (decorTog.GetComponent<Toggle>().isOn)
        {
            ShowDecorView();
        }
        else
        {
            PointerEventData pointerEventData =
                new PointerEventData(EventSystem.current);
            ExecuteEvents.Execute(decorTog, pointerEventData,
                ExecuteEvents.pointerClickHandler);
        }
    }

    public void HidePanel()
    {
    }

    public void ShowDecorView()
    {
        UpdateDecorNumber();
        decorView.gameObject.SetActive(true);
    }

    public void HideDecorView()
    {
        decorView.gameObject.SetActive(false);
    }

    public void ShowFlowerView()
    {
        flowerView.gameObject.SetActive(true);
    }

    public void HideFlowerView()
    {
        flowerView.gameObject.SetActive(false);
    }

    public void ShowPieceView()
    {
        pieceView.gameObject.SetActive(true);
    }

    public void HidePieceView()
    {
        pieceView.gameObject.SetActive(false);
    }

    /// <summary>
    /// The three tab handlers take the Toggle's new isOn value and open or close the matching view.
    /// </summary>
    public void DecorTabChanged(bool show)
    {
        if (show)
            ShowDecorView();
        else
            HideDecorView();
    }

    public void FlowerTabChanged(bool show)
    {
        if (show)
            ShowFlowerView();
        else
            HideFlowerView();
    }

    public void PieceTabChanged(bool show)
    {
        if (show)
            ShowPieceView();
        else
            HidePieceView();
    }

    public void ScrollOffView()
    {
        HidePanel();
    }

    /// <summary>
    /// The delay is in seconds and is awaited in ScrollOnDelay before ShowUpPanel runs.
    /// </summary>
    public void ScrollOnView(float delay)
    {
        StartCoroutine(ScrollOnDelay(delay));
    }

    IEnumerator ScrollOnDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        ShowUpPanel();
    }
    
    public void GotoMap()
    {
        StartCoroutine(UIBeforeLoadScene());
    }

    /// <summary>
    /// After a fixed three-second wait, unused resources are unloaded before the loading cover
    /// moves to FactoryScene. ClaimOrder and GotoMap share this path.
    /// </summary>
    IEnumerator UIBeforeLoadScene()
    {
        yield return new WaitForSeconds(3);
        Resources.UnloadUnusedAssets();
        PopupManager.Instance.ShowLoadingCover("FactoryScene");
    }

    public void MoveOutUI()
    {
    }

    /// <summary>
    /// After a 0.1 s wait, the sprite on each decor icon's first child is collected in child order.
    /// The shipping popup receives the child count, those sprites and the icon transforms as
    /// parallel arrays.
    /// </summary>
    public IEnumerator MoveInUI()
    {
        yield return new WaitForSeconds(0.1f);
        
        var sprites = new Sprite[decorContent.childCount];
        var transforms = decorContent.GetChildren().ToArray();
        for (int i = 0; i < decorContent.childCount; i++)
        {
            var child = decorContent.GetChild(i);
            sprites[i] = child.GetChild(0).GetComponent<Image>().sprite;
        }

        shippingPopup.ShowShippingRelease(decorContent.childCount, sprites, transforms);
    }

    IEnumerator GetAvatar()
    {
        var url = ServiceCenter.Instance.playerData.avatarUrl;
        if (url.Length > 0)
        {
            var www = new WWW(url);
            yield return www;

            if (www.texture)
            {
                playerAvatarImage.sprite = Sprite.Create(www.texture, new Rect(0.0f, 0.0f, www.texture.width, www.texture.height),
                    new Vector2(0.5f, 0.5f));
            }
            www.Dispose();
        }
    }

    public void UpdatePlayerName(string playerName)
    {
        playerNameText.text = playerName;
    }

    /// <summary>
    /// The sprite covers the whole texture, with its pivot at the centre.
    /// </summary>
    public void UpdatePlayerAvatar(Texture2D texture)
    {
        playerAvatarImage.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height),
            new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// The callback runs only after the one-second flight ends, so the house value changes when the
    /// effect reaches the exp text.
    /// </summary>
    public void PlayAddHouseValueFx(Transform fromTransform, Action addHouseValue)
    {
        addHousevalueFx.SetActive(true);
        addHousevalueFx.transform.position = fromTransform.position;
        addHousevalueFx.transform.DOMove(playerExpText.transform.position, 1).OnComplete(() =>
        {
            addHousevalueFx.SetActive(false);
            addHouseValue();
        });
    }

    /// <summary>
    /// DOKill runs the previous punch's OnKill, which resets the scale to one before the new punch
    /// starts. Without it, punches would stack from a scale that is already off.
    /// </summary>
    public void PlaySubCoinFx()
    {
        goldText.transform.DOKill();
        goldText.transform.DOPunchScale(new Vector3(0, -0.5f, 0), 1f, 3, 0.468f).SetEase(Ease.OutQuad)
            .OnKill(() => { goldText.transform.localScale = Vector3.one; });
        SoundManager.Instance.PlayGetCoinSound();
    }

    public void LoginFacebook()
    {
        FBManager.Instance.Login();
    }

    public void InviteFriend()
    {
        XGameClient.Instance.GetLeaderboard("123456789", "mrCoin", "",
            false, XGameClient.Order.LARGER, 0,
            delegate(XClientResponse response)
            {
                // A board of fewer than six rows (or none) has no sixth score to log.
                if ((response.data as XLeaderboardData)?.items.Count > 5)
                    Debug.Log(((XLeaderboardData) response.data).items[5].score);
            });
    }

    public void InviteFriend2()
    {
        FBManager.Instance.FacebookGameRequest();
    }

    public void InviteFriend3()
    {
        FBManager.Instance.FacebookGameRequest2();
    }

    public void InviteFriend4()
    {
        FBManager.Instance.FacebookGameRequest3();
    }

    /// <summary>
    /// Switching the alert off and back on restarts its enable-driven behaviour, even while it is
    /// already showing.
    /// </summary>
    public void ShowCoinLimitAlert()
    {
        coinLimitAlert.SetActive(false);
        coinLimitAlert.SetActive(true);
    }

    public void ShowFlowerLimitAlert()
    {
        flowerLimitAlert.SetActive(false);
        flowerLimitAlert.SetActive(true);
    }

    public void ShowPieceLimitAlert()
    {
        pieceLimitAlert.SetActive(false);
        pieceLimitAlert.SetActive(true);
    }

    public void ShowBuyItemFx(Transform target)
    {
        buyItemFx.transform.position = target.position;
        buyItemFx.GetComponent<ParticleSystem>().Play();
    }

    /// <summary>
    /// The item is added to itemToDos, which CheckOrderClaim checks for perfect placement.
    /// item.taskIndex is decorContent's child count before this icon is added; for example, the
    /// third icon gets 2. taskIndex picks the order markers, so the two numbers differ after a task
    /// with no matching item.
    /// </summary>
    public void AddDecorItemToList(Item item, int taskIndex, int theme = 0)
    {
        itemToDos.Add(item);

        var decorItem = Instantiate(listDecorItemPref);
        decorItem.name = "UI_" + item.name;
        var drag = decorItem.AddComponent<DecorUIDrag>();

        item.taskIndex = drag.siblingIndex = decorContent.childCount;
        drag.item = item;
        drag.mainCamera = mainCamera;
        drag.uiCamera = uiCamera;
        item.decorUIDrag = drag;

        drag.orderPositionCheck = orderPositionChecks[taskIndex];
        drag.orderPositionCheckSafe = orderPositionCheckSafes[taskIndex];
        drag.orderBonusCheck = orderBonusChecks[taskIndex];
        
        drag.receiptOrderPositionCheckSafe = ReceiptPopup.Instance.orderPositionCheckSafes[taskIndex];
        // The receipt's position-safe flag and bonus row for this task start hidden.
        drag.receiptOrderPositionCheckSafe.SetActive(false);
        drag.receiptOrderBonusCheck = ReceiptPopup.Instance.orderBonusChecks[taskIndex];
        // SetPieceBarValue counts the active parents of orderBonusChecks, so hiding or showing
        // these parents is what moves the piece bonus bar.
        drag.receiptOrderBonusCheck.transform.parent.gameObject.SetActive(false);

        var decorItemChild = (RectTransform) decorItem.transform.GetChild(0);

        // A theme within the item's sprite list picks the themed sprite. Any other theme falls
        // back to the world sprite renderer's sprite.
        if (theme >= 0 && theme < item.itemLevelSprites.Length)
        {
            decorItemChild.GetComponent<Image>().sprite = item.itemLevelSprites[theme].sprite;
        }
        else
            decorItemChild.GetComponent<Image>().sprite = item.GetSpriteRenderer().sprite;

        decorItemChild.GetComponent<Image>().SetNativeSize();
        // The icon starts fully transparent, and ShowDecorTask sets alpha back to 1.
        var dColor = decorItemChild.GetComponent<Image>().color;
        dColor.a = 0;
        decorItemChild.GetComponent<Image>().color = dColor;

        decorItem.transform.SetParent(decorContent, false);

        // The longer side is scaled to 110 units. Example: a 220x80 sprite gets scale 0.5 and
        // shows as 110x40.
        var max = decorItemChild.sizeDelta.x;
        if (max < decorItemChild.sizeDelta.y)
            max = decorItemChild.sizeDelta.y;
        var scale = 110 / max;
        decorItemChild.localScale = new Vector2(scale, scale);

        TutorialSupporter.Instance.DoYouNeedMyTransform(decorItem.transform);
    }

    /// <summary>
    /// A piece icon gets no task markers, is not added to itemToDos, uses itemSlotSprite and goes
    /// under piecesDecorContent. It is sized to 110 units the same way as decor icons.
    /// </summary>
    public void AddPieceItemToList(Item item)
    {
        var decorItem = Instantiate(listDecorItemPref);
        decorItem.name = "UI_" + item.name;
        var drag = decorItem.AddComponent<DecorUIDrag>();
        drag.item = item;
        drag.mainCamera = mainCamera;
        drag.uiCamera = uiCamera;

        var decorItemChild = (RectTransform) decorItem.transform.GetChild(0);
        decorItemChild.GetComponent<Image>().sprite = item.itemSlotSprite;
        decorItemChild.GetComponent<Image>().SetNativeSize();

        decorItem.transform.SetParent(piecesDecorContent, false);

        var max = decorItemChild.sizeDelta.x;
        if (max < decorItemChild.sizeDelta.y)
            max = decorItemChild.sizeDelta.y;
        var scale = 110 / max;
        decorItemChild.localScale = new Vector2(scale, scale);
    }

    /// <summary>
    /// Only pieces refresh a counter here. Other item types change nothing.
    /// </summary>
    public void StoreDecorItem(Item item)
    {
        if (item.itemType == Item.ItemType.PIECE)
        {
            UpdatePieceNumer();
        }
    }

    /// <summary>
    /// This counts pieces that are available and placed (not stored). Example: with maxPieceInRoom
    /// 5, four placed pieces return true and five return false.
    /// </summary>
    public bool CheckCanUsePiece()
    {
        var total = 0;
        var pieceItems = room.GetComponentsInChildren<PieceItem>(true);
        foreach (var pieceItem in pieceItems)
        {
            if (pieceItem.isAvailable && pieceItem.isStored == false)
            {
                total++;
            }
        }

        if (total < RoomManager.Instance.maxPieceInRoom)
            return true;
        return false;
    }

    /// <summary>
    /// This counts flowers in the room that are not stored. A new one is allowed only while the
    /// count is below maxFlowerInRoom.
    /// </summary>
    public bool CheckCanUseFlower()
    {
        var total = 0;
        for (int i = 0; i < RoomManager.Instance.roomFlowerItems.Count; i++)
        {
            if (RoomManager.Instance.roomFlowerItems[i].isStored == false)
            {
                total++;
            }
        }

        if (total < RoomManager.Instance.maxFlowerInRoom)
            return true;
        return false;
    }

    /// <summary>
    /// The panel is opened first, then all three tabs are set off. Select only moves EventSystem
    /// focus to the chosen tab. The icon is found by a substring match on its "UI_" + item name.
    /// Names starting with "Piece", or with no known prefix, highlight nothing.
    /// </summary>
    public void ActiveUIItem(string itemName)
    {
        ShowUpPanel();

        var decorTog = decorPanel.transform.Find("DecorTab");
        var mergeTog = decorPanel.transform.Find("MergeTab");
        var pieceTog = decorPanel.transform.Find("PiecesTab");

        decorTog.GetComponent<Toggle>().isOn = false;
        mergeTog.GetComponent<Toggle>().isOn = false;
        pieceTog.GetComponent<Toggle>().isOn = false;

        Transform target = null;
        if (itemName.StartsWith("Decor"))
        {
            decorTog.GetComponent<Toggle>().Select();

            foreach (Transform child in decorContent)
            {
                if (child.name.Contains(itemName))
                {
                    target = child;
                    break;
                }
            }
        }
        else if (itemName.StartsWith("Flower"))
        {
            mergeTog.GetComponent<Toggle>().Select();
            foreach (Transform child in mergeDecorContent)
            {
                if (child.name.Contains(itemName))
                {
                    target = child;
                    break;
                }
            }
        }
        else if (itemName.StartsWith("Piece"))
        {
        }

        // After a random 0–1 s wait, the icon punches up 30 units over 1 s and then waits 2 s. The
        // sequence plays twice. Both the complete and kill callbacks restore the icon's start
        // position. The id lets CancleAcitveFromMissionPopup stop it.
        if (target != null)
        {
            var time = UnityEngine.Random.Range(0, 1f);
            DOTween.Sequence().AppendInterval(time).AppendCallback(() =>
            {
                var shakeTime = 1f;
                var vOrg = ((RectTransform) target).anchoredPosition3D;
                target.DOPunchPosition(new Vector3(0, 30, 0), shakeTime, 3, 1).OnComplete(() =>
                {
                    ((RectTransform) target).anchoredPosition3D = vOrg;
                }).OnKill(() =>
                {
                    ((RectTransform) target).anchoredPosition3D = vOrg;
                });
            }).AppendInterval(2).SetLoops(2).SetId("MissionActiveItem").OnKill(() =>
            {
                target.DOKill();
            });

            // Clicking the highlighted icon stops the highlight.
            target.GetComponent<Button>().onClick.AddListener(() =>
            {
                CancleAcitveFromMissionPopup();
            });
        }
    }

    /// <summary>
    /// Killing by id runs the sequence's OnKill, which kills the icon's punch tween, and that
    /// tween's own OnKill restores the icon's position.
    /// </summary>
    void CancleAcitveFromMissionPopup()
    {
        DOTween.Kill("MissionActiveItem");
    }

    /// <summary>
    /// Example: "Decor_3.12_a(2)" gives theme 2 and base "Decor_3.12_a". The text after the last
    /// underscore is cut, giving "Decor_3.12". Splitting at the dots gives room 3, so the sprite
    /// "Decor_3_12" plus room 3's theme-2 postfix is looked up in SpriteAtlas/Room3. An empty id
    /// returns null.
    /// </summary>
    Sprite GetDecorSprite(string decor)
    {
        if (decor.Length == 0)
            return null;

        // Clone on a string returns the same instance. Strings are immutable, so nothing below
        // changes decor.
        var itemName = decor.Clone() as string;

        var openIndex = itemName.IndexOf('(');

        var closeIndex = itemName.IndexOf(')');

        var baseName = itemName;

        int iTheme = 0;

        if (openIndex > -1 && closeIndex > -1 && closeIndex > openIndex)
        {
            baseName = itemName.Substring(0, openIndex);

            // A theme between the brackets that is not a number falls back to theme 0.
            if (!int.TryParse(itemName.Substring(openIndex + 1, closeIndex - openIndex - 1), out iTheme))
            {
                iTheme = 0;
            }
        }

        var firstUnderscore = baseName.IndexOf("_");
        var lastUnderscore = baseName.LastIndexOf("_");
        // The cut happens only when there are at least two underscores. A single underscore
        // belongs to the prefix and is kept.
        if (lastUnderscore > firstUnderscore)
        {
            baseName = baseName.Substring(0, lastUnderscore);
        }

        var nameParts = baseName.Split('.');

        // The room number comes from the part before the first dot after the prefix is removed. An
        // id without a dot fails at nameParts[1], and a non-numeric room number throws here.
        var room = int.Parse(nameParts[0].Replace("Decor_","").Replace("Piece_",""));
        
        var postFixString = "";
        var postFixs = decorMaterialScriptable.decorPostFixs;

        // Only the first postfix entry for the room is used. Themes 0–3 pick their postfix, and
        // any other theme leaves it empty.
        for (int i = 0; i < postFixs.Count; i++)
        {
            if (postFixs[i].room == room)
            {
                if (iTheme == 0)
                {
                    postFixString = postFixs[i].theme0PostFix;
                    break;
                }
                else if (iTheme == 1)
                {
                    postFixString = postFixs[i].theme1PostFix;
                    break;
                }
                else if (iTheme == 2)
                {
                    postFixString = postFixs[i].theme2PostFix;
                    break;
                }
                else if (iTheme == 3)
                {
                    postFixString = postFixs[i].theme3PostFix;
                    break;
                }

                break;
            }
        }

        var spriteName = nameParts[0] + "_" + nameParts[1] + postFixString;
        // A missing atlas returns null. A missing sprite name depends on what
        // SpriteAtlas.GetSprite returns.
        var spriteAltas = Resources.Load<SpriteAtlas>("SpriteAtlas/Room" + room);
        if (spriteAltas)
        {
            return spriteAltas.GetSprite(spriteName);
        }

        return null;
    }

    /// <summary>
    /// A drop counts as perfect within 0.5 world units of the item's origin, measured with z set to
    /// 0. A perfect drop spawns a particle effect that is destroyed after 2 s. The return value
    /// tells the caller whether the drop was perfect.
    /// </summary>
    public bool CheckOrderClaim(Item item)
    {
        var taskCount = 0;
        var doneTask = 0;

        var isPerfect = false;
        var itemPosFinal = item.transform.position;
        itemPosFinal.z = 0;
        if ((item.GetOriginPosition() - itemPosFinal).magnitude <= 0.5f)
        {
            isPerfect = true;
            var userFx = Instantiate(positionPerfectFx.gameObject);
            userFx.transform.position = item.transform.position;
            userFx.GetComponent<ParticleSystem>().Play();
            Destroy(userFx, 2f);
        }

        for (int i = 0; i < factoryOrderData.factoryOrderTaskDatas.Count; i++)
        {
            var orderTask = factoryOrderData.factoryOrderTaskDatas[i];
            // A task counts as done when it is the task of the item just dropped (its list icon
            // holds that task's markers) or its FinishCheck is already showing. The claim button is
            // enabled only once every task counts.
            if (orderTask.itemRealId == item.name && item.decorUIDrag.orderPositionCheck == orderPositionChecks[i])
            {
                var bg = orderTasks[i].transform.Find("bg");
                bg.Find("FinishCheck").gameObject.SetActive(true);

                bg.GetComponent<Image>().color = Color.white;
                bg.Find("Image").GetComponent<Image>().color = Color.white;

                if (i < ReceiptPopup.Instance.decorTasks.Length)
                {
                    var rbg = ReceiptPopup.Instance.decorTasks[i].Find("bg");
                    rbg.GetComponent<Image>().color = Color.white;
                    rbg.Find("Image").GetComponent<Image>().color = Color.white;
                }
                    
                taskCount++;
            }
            else if (orderTasks[i].transform.Find("bg").Find("FinishCheck").gameObject.activeInHierarchy)
            {
                taskCount++;
            }
        }

        // When every task counts, the claim button turns on and the to-do items are checked. The
        // dropped item counts only if this drop was perfect; the others are measured again against
        // their origins. If all are at their origins, the totals show 5% more: 1000 coin shows as
        // 1050, and house value is cut to an int.
        if (taskCount == factoryOrderData.factoryOrderTaskDatas.Count)
        {
            orderClaimButton.interactable = true;

            for (int i = 0; i < itemToDos.Count; i++)
            {
                if (itemToDos[i] == item)
                {
                    if (isPerfect)
                        doneTask++;
                    continue;
                }

                var itemPos = itemToDos[i].transform.position;
                itemPos.z = 0;
                if ((itemToDos[i].GetOriginPosition() - itemPos).magnitude <= 0.5f)
                {
                    doneTask++;
                }
            }

            if (doneTask == factoryOrderData.factoryOrderTaskDatas.Count)
            {
                if(!TutorialManager.Instance.IsDone)
                    ServiceCenter.Instance.AnalyticTracking(Step.TUTORIALTRACKINGEVENTS.Tutorial2_7);
                bonusCheck.SetActive(true);
                orderGoldTotalText.text = template.ParseToString(factoryOrderData.coin * 1.05) ?? "";
                orderHousevalueTotalText.text = ((int)(factoryOrderData.houseValue * 1.05f)).ToString();
            }
            else
            {
                bonusCheck.SetActive(false);
                orderGoldTotalText.text = template.ParseToString(factoryOrderData.coin);
                orderHousevalueTotalText.text = factoryOrderData.houseValue.ToString();
            }
        }
        else
        {
            // Any task that does not count keeps the claim button off, even if it was on before.
            orderClaimButton.interactable = false;
        }

        return isPerfect;
    }

    /// <summary>
    /// Trash whose indexInList falls outside trashTasks is ignored with no effect. Otherwise the
    /// slot and its receipt row turn white and show the bonus text, formatted to one decimal place
    /// (0.5 shows as "+0.5%").
    /// </summary>
    public void CheckOrderTrash(TrashItem trashItem)
    {
        if (trashItem.indexInList < 0 || trashItem.indexInList >= trashTasks.Length)
            return;

        var userFx = Instantiate(trashFx.gameObject);
        userFx.transform.position = trashItem.transform.position;
        userFx.GetComponent<ParticleSystem>().Play();
        Destroy(userFx, 2f);

        var taskItem = trashTasks[trashItem.indexInList].transform;
        taskItem.Find("BonusCheck").gameObject.SetActive(true);
        taskItem.Find("BonusCheck").GetChild(0).GetComponent<Text>().text =
            "+" + trashTaskBonus.ToString("0.0") + "%";
        taskItem.Find("bg").GetComponent<Image>().color = Color.white;
        taskItem.Find("bg/Image").GetComponent<Image>().color = Color.white;

        
        var receiptTaskItem = ReceiptPopup.Instance.trashTasks[trashItem.indexInList].transform;
        receiptTaskItem.Find("BonusCheck").gameObject.SetActive(true);
        receiptTaskItem.Find("BonusCheck").GetChild(0).GetComponent<Text>().text =
            "+" + trashTaskBonus.ToString("0.0") + "%";
        receiptTaskItem.Find("bg").GetComponent<Image>().color = Color.white;
        receiptTaskItem.Find("bg/Image").GetComponent<Image>().color = Color.white;
        
        var activeTotal = 0;
        for (int i = 0; i < trashTasks.Length; i++)
        {
            if (trashTasks[i].transform.Find("BonusCheck").gameObject.activeInHierarchy)
                activeTotal++;
        }

        // The full-trash check compares against the trashTasks length, not against the number of
        // trash items picked in Start.
        if (activeTotal == trashTasks.Length)
        {
            trashBonusCheck.SetActive(true);
        }
        else
        {
            trashBonusCheck.SetActive(false);
        }
        
        SetTrashBarValue();
        
        ShowTrashBonusRate(trashItem.transform.position, trashItem.indexInList);

        // The tutorial events follow how many trash markers are showing: the first, second and
        // third cleared trash each send their own event.
        if (!TutorialManager.Instance.IsDone)
        {
            if (activeTotal == 1)
                ServiceCenter.Instance.AnalyticTracking(Step.TUTORIALTRACKINGEVENTS.Tutorial2_8);
            else if (activeTotal == 2)
                ServiceCenter.Instance.AnalyticTracking(Step.TUTORIALTRACKINGEVENTS.Tutorial2_9);
            else if (activeTotal == 3) 
                ServiceCenter.Instance.AnalyticTracking(Step.TUTORIALTRACKINGEVENTS.Tutorial2_10);
        }
    }

    /// <summary>
    /// This makes the icons that AddDecorItemToList created transparent visible again.
    /// </summary>
    public void ShowDecorTask()
    {
        for (int i = 0; i < decorContent.childCount; i++)
        {
            var image = decorContent.GetChild(i).GetChild(0).GetComponent<Image>();
            var color = image.color;
            color.a = 1f;
            image.color = color;
        }
    }

    /// <summary>
    /// The bar maximum is the order's task count. The text is the count times decorTaskBonus; for
    /// example, 2 active with a bonus of 1 shows "+2%".
    /// </summary>
    public void SetPieceBarValue()
    {
        var activeCount = 0;
        for (int i = 0; i < orderBonusChecks.Length; i++)
        {
            if (orderBonusChecks[i].transform.parent.gameObject.activeInHierarchy)
                activeCount++;
        }
        
        pieceBonusBar.SetBarValue(activeCount, factoryOrderData.factoryOrderTaskDatas.Count);
        ReceiptPopup.Instance.pieceBonusBar.SetBarValue(activeCount, factoryOrderData.factoryOrderTaskDatas.Count);

        orderBonusText.text = "+" + (activeCount * decorTaskBonus) + "%";
    }

    /// <summary>
    /// The bar maximum is fixed at 3, matching the three trash items picked in Start. For example,
    /// 2 cleared with 0.5 shows "+1%".
    /// </summary>
    public void SetTrashBarValue()
    {
        var activeCount = 0;
        for (int i = 0; i < trashTasks.Length; i++)
        {
            if (trashTasks[i].transform.Find("BonusCheck").gameObject.activeInHierarchy)
                activeCount++;
        }

        trashBonusBar.SetBarValue(activeCount, 3);
        ReceiptPopup.Instance.trashBonusBar.SetBarValue(activeCount, 3);

        trashBonusText.text = "+" + (activeCount * trashTaskBonus) + "%";
    }

    /// <summary>
    /// A clone of the bonus label starts at vStart and jumps to the task row in 1 s. The arc height
    /// is random between 0.75 and 2, and its sign flips when the random int 0–9 is even (5 of the
    /// 10 values). The clone is destroyed at 1.05 s, just after it lands.
    /// </summary>
    public void ShowBonusRate(Vector3 vStart, int index)
    {
        var bonusRateFx = Instantiate(this.bonusRateFx);
        bonusRateFx.SetActive(true);
        bonusRateFx.transform.SetParent(transform);
        bonusRateFx.transform.position = vStart;
        bonusRateFx.transform.localScale = Vector3.one;
        
        bonusRateFx.transform.GetChild(0).GetComponent<Text>().text = "+" + decorTaskBonus + "%";
        var endPos = orderTasks[index].transform.position;
        var power = UnityEngine.Random.Range(0.75f, 2f);
        if (UnityEngine.Random.Range(0, 10) % 2 == 0)
            power *= -1;
        
        bonusRateFx.transform.DOJump(endPos, power, 1, 1f);
        
        Destroy(bonusRateFx, 1.05f);
    }
    
    public void ShowTrashBonusRate(Vector3 vStart, int index)
    {
        var bonusRateFx = Instantiate(this.bonusRateFx);
        bonusRateFx.SetActive(true);
        bonusRateFx.transform.SetParent(Instance.transform);
        // The trash sits in the world seen by mainCamera, so its position goes through screen
        // space into uiCamera's world, with z set to 0 so it lies on the canvas plane.
        var pos = uiCamera.ScreenToWorldPoint(mainCamera.WorldToScreenPoint(vStart));
        pos.z = 0;
        bonusRateFx.transform.position = pos;
        bonusRateFx.transform.localScale = Vector3.one;
        
        bonusRateFx.transform.GetChild(0).GetComponent<Text>().text = "+" + trashTaskBonus + "%";
        var endPos = trashTasks[index].transform.position;
        var power = UnityEngine.Random.Range(0.75f, 2f);
        if (UnityEngine.Random.Range(0, 10) % 2 == 0)
            power *= -1;

        // A random 0–0.6 s delay spreads out labels that start together. The destroy time adds the
        // same delay, so each label still lands before it is removed.
        var delay = UnityEngine.Random.Range(0f, 0.6f);
        bonusRateFx.transform.DOJump(endPos, power, 1, 1f).SetDelay(delay);
        
        Destroy(bonusRateFx, 1.05f + delay);
    }

    /// <summary>
    /// The ScrollRect is three parents above the task row. The target y is clamped between 0 and
    /// the content height. One call takes a single SmoothDamp step, with its velocity kept in
    /// vScrollCenterVel, so the content reaches the target only when this is called every frame.
    /// </summary>
    public void ScrollTaskToCenter(int taskIndex)
    {
        var orderTransform = orderTasks[taskIndex].transform;
        var scrollRect = orderTransform.parent.parent.parent.GetComponent<ScrollRect>();
        var nPos = (Vector3)scrollRect.GetSnapToPositionToBringChildIntoView((RectTransform) orderTransform);
        if (nPos.y < 0)
            nPos.y = 0;
        if (nPos.y > scrollRect.content.sizeDelta.y)
            nPos.y = scrollRect.content.sizeDelta.y;

        scrollRect.content.localPosition = Vector3.SmoothDamp(scrollRect.content.localPosition, nPos,
            ref vScrollCenterVel, 0.2f);
    }

    public static int RoomIndex = 1;
    
    private static RoomSceneUI _instance;

    /// <summary>
    /// These are percentages: ClaimOrder multiplies by 0.01, so 1 means +1% per task.
    /// </summary>
    public float decorTaskBonus = 1f;
    public float trashTaskBonus = 0.5f;
    /// <summary>
    /// This keeps SmoothDamp's velocity between calls to ScrollTaskToCenter.
    /// </summary>
    private Vector3 vScrollCenterVel = Vector3.zero;

    private float fCanvasScale = 1.0f;
    /// <summary>
    /// This holds the task items that are hidden in the room. CheckOrderClaim measures each one's
    /// distance from its origin.
    /// </summary>
    private List<Item> itemToDos = new List<Item>();

    public CustomerDataScriptable customerDataScriptable;
    public DecorMaterialScriptable decorMaterialScriptable;
    public BoosterScriptable boosterScriptable;
    public Text playerLevelText;
    public Text playerExpText;
    public Image playerExpBarImage;
    public Text goldText;
    public Text goldPerSecondText;
    public TemplateList template;

    public Image playerAvatarImage;
    public Text playerNameText;
    public RectTransform decorPanel;
    public Text mergeDecorCountText;
    public Transform decorContent;
    public Transform mergeDecorContent;
    public Transform piecesDecorContent;
    public GameObject listDecorItemPref;
    public GameObject flowerDecorItemPref;
    public Transform decorView;
    public Transform flowerView;
    public Transform pieceView;
    public Text pieceNumberText;
    public Text flowerNumberText;
    public GameObject decorTabNotice;
    public RectTransform rightofPanelTransform;

    public GameObject addHousevalueFx;
    public Material currentSelectMaterial;

    public GameObject coinLimitAlert;
    public GameObject flowerLimitAlert;
    public GameObject pieceLimitAlert;

    public GameObject shopButtonNotice;
    public Transform backButton;
    public RectTransform shopButton;
    public RectTransform closeShopButton;
    public Transform topInfo;
    public GameObject buyItemFx;

    public Image orderAvatar;
    /// <summary>
    /// These arrays run in parallel, indexed by order task number. AddDecorItemToList hands entries
    /// from the same index to a list icon.
    /// </summary>
    public GameObject[] orderTasks;
    public PowerBar2[] orderPositionChecks;
    public GameObject[] orderPositionCheckSafes;
    public Text[] orderBonusChecks;
    public Text orderGoldText;
    public Text orderHousevalueText;
    public Text orderGoldTotalText;
    public Text orderHousevalueTotalText;
    public GameObject bonusCheck;
    /// <summary>
    /// This is indexed by a TrashItem's indexInList, and ReceiptPopup.trashTasks uses the same
    /// indexes.
    /// </summary>
    public GameObject[] trashTasks;
    public GameObject trashBonusCheck;
    public PowerBar pieceBonusBar;
    public PowerBar trashBonusBar;
    public Button orderClaimButton;
    public ParticleSystem orderFinishFx;

    public PowerBar2 orderPositionCheck;
    public GameObject orderPositionCheckSafe;
    public Text orderBonusText;
    public Text trashBonusText;

    public ShippingPopup shippingPopup;
    public RectTransform bottomTransform;
    public RectTransform rightTransform;

    public Camera tutorialCamera;
    public GameObject bonusRateFx;
    public SpriteRenderer uiDragOutline;
    public Camera mainCamera;
    public Camera uiCamera;

    public ParticleSystem trashFx;
    public ParticleSystem positionPerfectFx;

    public Material map2Mat;
    public Material map3Mat;

    [HideInInspector] public bool IsFinishLoadItem = false;

    /// <summary>
    /// This points to an entry of playerData.factoryOrderDatas. After ClaimOrder removes that
    /// entry, it still holds the order.
    /// </summary>
    private FactoryOrderData factoryOrderData;
    private bool prevOpenDecorView;
    private bool prevOpenFlowerView;
    private bool prevOpenPieceView;

    private TrackingService trackingService;

    /// <summary>
    /// This stays null when the room prefab fails to load. UpdatePieceNumer, UpdateDecorNumber and
    /// CheckCanUsePiece read it without checking.
    /// </summary>
    private GameObject room;
    /// <summary>
    /// This is set only for a duplicate destroyed in Awake.
    /// </summary>
    private bool bSkipDestroy = false;
}
