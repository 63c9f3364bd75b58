/*
 * Runs a singleton map popup that offers up to three randomly generated delivery orders, shows
 * fame and prestige progress, and sells order refreshes. ShowPopup slides the panel in and calls
 * RefreshNewOrder when there are no orders yet or the stored deadline has passed, and then calls
 * RefreshPopup, which draws everything from ServiceCenter.Instance.playerData. RefreshNewOrder
 * picks distinct decor ids from a window of a per-prestige table and builds each order with
 * CreateOrderDataFromID. It places each order with GetPosition, stores a deadline one hour ahead,
 * and restarts CountDown, which unlocks the free refresh when that deadline passes. The two
 * refresh buttons share one confirm panel, and prevFree tells the confirm handler which button
 * opened it.
 */
#pragma warning disable 0618
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class MapPopup : MonoBehaviour
{
	public Button closeButton;
	public Button expandButton;
	public Button unexpandButton;

	public Transform mapContent;
	public Transform pointerTransform;

	public GameObject prestigePanel;
	public PrestigePopup prestigePopup;

	public OrderPreviewPopup orderPreviewPopup;

	public PowerBar2 fameBar;

	public Transform order1Transform;
	public Transform order2Transform;
	public Transform order3Transform;

	public Button freeRefreshButton;
	public Button gemRefreshButton;
	/// <summary>
	/// Gem price of a paid refresh. It is written onto the gem button's label in Start and compared
	/// with the gem balance before the confirm panel opens.
	/// </summary>
	public int gemToRefresh = 5;

	/// <summary>
	/// GetPosition reads only points 0 to 2 of a randomly chosen collider, so each collider needs
	/// at least three points. An empty array makes the index-0 lookup throw for any map it serves.
	/// </summary>
	public PolygonCollider2D[] map1Collider2Ds;
	public PolygonCollider2D[] map2Collider2Ds;
	public PolygonCollider2D[] map3Collider2Ds;

	/// <summary>
	/// Confirm panel opened by both refresh buttons and hidden again at the end of the confirm
	/// handler.
	/// </summary>
	public Transform refreshPanel;
	public Button confirmRefreshButton;

	/// <summary>
	/// Each house button must have a first child that marks it as reached, plus children named
	/// "EnhanceButton" and "MoveButton"; RefreshPopup toggles all three.
	/// </summary>
	public Button house1;
	public Button house2;
	public Button house3;
	public GameObject star1;
	public GameObject star2;
	public GameObject star3;
	public GameObject cloud1;
	public GameObject cloud2;
	public GameObject dominate1;
	public GameObject dominate2;

	public Image houseImage;
	public Sprite house1Icon;
	public Sprite house2Icon;
	public Sprite house3Icon;

	public Text infoText;

    public GameObject[] roomList;
	/// <summary>
	/// Slid horizontally to show and hide the popup: x 0 is shown and x -950 is hidden.
	/// </summary>
	private RectTransform firstChild;

    private TrackingService trackingService;

	/// <summary>
	/// Written by whichever refresh button opened the panel; the confirm handler charges gems only
	/// when this is false.
	/// </summary>
	private bool prevFree;

	private static MapPopup _instance;
	public static MapPopup Instance
	{
		get
		{
			return _instance;
		}
	}

	/// <summary>
	/// Keeps the first instance and destroys the GameObject of any later copy; only the kept
	/// instance caches its first child.
	/// </summary>
	private void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Destroy(this.gameObject);
		}
		else
		{
			_instance = this;
			firstChild = (RectTransform) transform.GetChild (0);
		}
	}

	// Use this for initialization
	void Start ()
	{
		// Used only to report the gem value after a paid refresh.
		trackingService = ServiceCenter.Instance.GetService<TrackingService> ();

		gemRefreshButton.onClick.AddListener (() =>
		{
			SoundManager.Instance.PlaySoundEfx (SoundManager.Instance.buttonSound);

			// The balance is checked when the panel opens; the confirm handler subtracts the price
			// without checking again.
			if (ServiceCenter.Instance.playerData.gem.value >= gemToRefresh)
			{
				refreshPanel.gameObject.SetActive (true);
				prevFree = false;
			}
			else
			{
				// With no shop popup present, a click with too few gems only plays the sound.
				if(ShopPopup.Instance)
					ShopPopup.Instance.ShowPopup (3);
			}
		});

		freeRefreshButton.onClick.AddListener (() =>
		{
			SoundManager.Instance.PlaySoundEfx (SoundManager.Instance.buttonSound);

			refreshPanel.gameObject.SetActive (true);
			prevFree = true;
		});

		gemRefreshButton.GetComponentInChildren<Text> ().text = gemToRefresh.ToString ();

		confirmRefreshButton.onClick.AddListener (() =>
		{
			SoundManager.Instance.PlaySoundEfx (SoundManager.Instance.buttonSound);

			if (prevFree)
			{
				RefreshNewOrder ();
			}
			else
			{
				// Gems are taken before the orders are rebuilt, and the changed gem object is then
				// passed to the tracking service.
				ServiceCenter.Instance.playerData.gem.value -= gemToRefresh;
				RefreshNewOrder ();
				trackingService.UpdateObject (ServiceCenter.Instance.playerData.gem);
			}

			// Redraws the markers, because RefreshNewOrder only writes player data.
			RefreshPopup ();

			// Reopens an open preview so it shows the replaced order for the same slot, or closes it
			// when the refresh left that slot empty.
			if (OrderPreviewPopup.Instance && OrderPreviewPopup.Instance.IsShowing ())
			{
				// Slot 1 needs no check because RefreshNewOrder never sets order1Data to null.
				var slot = OrderPreviewPopup.Instance.orderID;
				if ((slot == 2 && ServiceCenter.Instance.playerData.mapOrderData.order2Data == null) || (slot == 3 && ServiceCenter.Instance.playerData.mapOrderData.order3Data == null))
				{
					OrderPreviewPopup.Instance.ClosePopup ();
				}
				else
				{
					OrderPreviewPopup.Instance.ShowPopup (OrderPreviewPopup.Instance.orderID);
				}
			}

			refreshPanel.gameObject.SetActive (false);
		});

		houseImage.GetComponent<Button> ().onClick.AddListener (() =>
		{
			ShowInfo ();
		});
	}

	// Update is called once per frame
	void Update ()
	{
	}

	void OnDestroy ()
	{
		// Only the kept instance clears the static reference; a copy destroyed in Awake leaves it.
		if (_instance == this)
		{
			_instance = null;
		}
	}

	/// <summary>
	/// Slides the panel in and makes sure orders exist before drawing them; RefreshPopup has to run
	/// last so it sees any orders generated here.
	/// </summary>
	public void ShowPopup ()
	{
		if (firstChild == null)
		{
			firstChild = (RectTransform) transform.GetChild (0);
		}
		gameObject.SetActive (true);
		firstChild.DOAnchorPosX (0, 0.6f);

		prestigePanel.SetActive (false);

		SoundManager.Instance.PlaySoundEfx (SoundManager.Instance.popupSound);

		var currentOrder = ServiceCenter.Instance.playerData.currentMapOrder;

		// A negative value marks a first opening: it is reset to 0 and orders are generated.
		if (ServiceCenter.Instance.playerData.currentInListOrder < 0)
		{
			ServiceCenter.Instance.playerData.currentInListOrder = 0;
			RefreshNewOrder();
		}

		// The deadline is stored as text by RefreshNewOrder through DateTime.ToString and read
		// back here with DateTime.Parse. An empty string or a passed deadline generates new
		// orders; a future one keeps the free button locked and runs the countdown.
		if (ServiceCenter.Instance.playerData.mapOrderData.timeRemaining.Length > 0)
		{
			DateTime dt = DateTime.Parse (ServiceCenter.Instance.playerData.mapOrderData.timeRemaining);
			if (dt.CompareTo (DateTime.Now) <= 0)
			{
				RefreshNewOrder ();
			}
			else
			{
				freeRefreshButton.interactable = false;
				StartCoroutine (CountDown ());
			}
		}
		else
		{
			RefreshNewOrder ();
		}

		RefreshPopup ();
	}

	/// <summary>
	/// Hides every star and house overlay first and then turns back on only those that the fame and
	/// prestige counts call for, so the method can be called again at any time.
	/// </summary>
	public void RefreshPopup()
	{
		star1.SetActive (false);
		star2.SetActive (false);
		star3.SetActive (false);
		house1.transform.GetChild (0).gameObject.SetActive (false);
		house2.transform.GetChild (0).gameObject.SetActive (false);
		house3.transform.GetChild (0).gameObject.SetActive (false);
		house1.transform.Find("EnhanceButton").gameObject.SetActive (false);
		house2.transform.Find("EnhanceButton").gameObject.SetActive (false);
		house3.transform.Find("EnhanceButton").gameObject.SetActive (false);
		house1.transform.Find("MoveButton").gameObject.SetActive (false);
		house2.transform.Find("MoveButton").gameObject.SetActive (false);
		house3.transform.Find("MoveButton").gameObject.SetActive (false);

		var prestigeCount = ServiceCenter.Instance.playerData.prestigeCount;

		// Fame tiers of ten earned beyond the spent prestige fill the bar and show Enhance on the
		// house of the current stage. For example, fame 25 with prestige 1 gives 2 > 1, so house1
		// gets the button.
		if (ServiceCenter.Instance.playerData.fameCount / 10 > prestigeCount)
		{
			fameBar.SetBarValue (10, 0, 10);
			if (prestigeCount < 3)
			{
				house1.transform.Find("EnhanceButton").gameObject.SetActive (true);
			}
			else if (prestigeCount < 6)
			{
				house2.transform.Find("EnhanceButton").gameObject.SetActive (true);
			}
			else
			{
				house3.transform.Find("EnhanceButton").gameObject.SetActive (true);
			}
		}
		else
		{
			// Otherwise the bar shows progress within the current tier; for example, fame 17 shows
			// 7 of 10.
			fameBar.SetBarValue (ServiceCenter.Instance.playerData.fameCount % 10, 0, 10);
		}

		if (ServiceCenter.Instance.playerData.fameCount > 0)
		{
			// Stars count the tiers within a group of thirty. Fame 25 gives 25 % 30 / 10 = 2
			// stars. Fame 30 gives 0, which becomes 3 when prestige is below 3, because an unspent
			// tier remains.
			var starCount = (ServiceCenter.Instance.playerData.fameCount % 30 / 10) % 3;
			if (starCount == 0 && prestigeCount < ServiceCenter.Instance.playerData.fameCount / 10)
			{
				starCount = 3;
			}

			if (starCount > 0)
			{
				star1.SetActive (true);
			}
			if (starCount > 1)
			{
				star2.SetActive (true);
			}
			if (starCount > 2)
			{
				star3.SetActive (true);
			}
		}

		// The stage is chosen by prestige: 0 to 2 is the first house, 3 to 5 the second, and 6 and
		// above the third. The cloud and dominate overlays come off as stages open.
		if (prestigeCount < 3)
		{
			houseImage.sprite = house1Icon;
			cloud1.SetActive (true);
			cloud2.SetActive (true);
			dominate1.SetActive (true);
			dominate2.SetActive (true);
			// At exactly 30 fame the first house counts as completed. The Enhance button possibly
			// turned on above is hidden again, and the move button appears on the next house.
			if (ServiceCenter.Instance.playerData.fameCount == 30)
			{
				cloud1.SetActive (false);
				cloud2.SetActive (true);
				dominate1.SetActive (false);
				dominate2.SetActive (true);
				house1.transform.GetChild (0).gameObject.SetActive (true);
				house1.transform.Find ("EnhanceButton").gameObject.SetActive (false);
				house2.transform.Find ("MoveButton").gameObject.SetActive (true);
			}
		}
		else if (prestigeCount < 6)
		{
			houseImage.sprite = house2Icon;
			cloud1.SetActive (false);
			cloud2.SetActive (true);
			dominate1.SetActive (false);
			dominate2.SetActive (true);
			house1.transform.GetChild (0).gameObject.SetActive (true);
			// The same completion rule for the second stage, at exactly 60 fame.
			if (ServiceCenter.Instance.playerData.fameCount == 60)
			{
				cloud1.SetActive (false);
				cloud2.SetActive (false);
				dominate1.SetActive (false);
				dominate2.SetActive (false);
				house2.transform.GetChild (0).gameObject.SetActive (true);
				house2.transform.Find ("EnhanceButton").gameObject.SetActive (false);
				house3.transform.Find ("MoveButton").gameObject.SetActive (true);
			}
		}
		else
		{
			houseImage.sprite = house3Icon;
			cloud1.SetActive (false);
			cloud2.SetActive (false);
			dominate1.SetActive (false);
			dominate2.SetActive (false);
			house1.transform.GetChild (0).gameObject.SetActive (true);
			house2.transform.GetChild (0).gameObject.SetActive (true);
			if (prestigeCount >= 9)
			{
				house3.transform.GetChild (0).gameObject.SetActive (true);
				house3.transform.Find ("EnhanceButton").gameObject.SetActive (false);
			}
		}

		houseImage.GetComponent<NativeSizeScale> ().SetNativeSize ();

		// Set when the slot named by currentInListOrder holds an order whose id differs from
		// factoryOrderDatas[0].id. It then unlocks all three markers. That comparison needs
		// factoryOrderDatas to be non-empty.
		bool prevTutorial = false;

		if (ServiceCenter.Instance.playerData.mapOrderData.order1Data != null)
		{
			order1Transform.gameObject.SetActive (true);
			// Killing earlier tweens first keeps repeated redraws from stacking bob loops. The
			// marker sits 65 units above the stored position, and the click button sits on the
			// position itself.
			order1Transform.DOKill ();
			((RectTransform) order1Transform).anchoredPosition3D = ServiceCenter.Instance.playerData.mapOrderData.vOrder1Position + new Vector3(0, 65, 0);
			((RectTransform) mapContent.Find ("Button1")).anchoredPosition3D = ServiceCenter.Instance.playerData.mapOrderData.vOrder1Position;
			// Endless relative yoyo of 0.25 on world Y; slots 2 and 3 use delays of 0.1 and 0.2 so
			// the markers bob out of step.
			order1Transform.DOMoveY (0.25f, 0.6f).SetRelative ().SetLoops (-1, LoopType.Yoyo);

			var customerID = ServiceCenter.Instance.playerData.mapOrderData.order1Data.customerId;
			// customerId lies from 1 to 10 as set in CreateOrderDataFromID, so subtracting 1 gives
			// an index from 0 to 9 into customerInfos.
			order1Transform.Find ("Avatar").GetComponent<Image> ().sprite = FactorySceneUI.Instance.customerDataScriptable.customerInfos[customerID - 1].avatar;

			if (ServiceCenter.Instance.playerData.currentInListOrder == 1 && ServiceCenter.Instance.playerData.factoryOrderDatas [0].id != ServiceCenter.Instance.playerData.mapOrderData.order1Data.id)
			{
				prevTutorial = true;
			}
		}
		else
		{
			// For an empty slot the marker is hidden and its button is pushed to x 5000.
			order1Transform.gameObject.SetActive (false);
			((RectTransform) mapContent.Find ("Button1")).anchoredPosition3D = new Vector3 (5000, 0, 0);
		}

		if (ServiceCenter.Instance.playerData.mapOrderData.order2Data != null)
		{
			order2Transform.gameObject.SetActive (true);
			order2Transform.DOKill ();
			((RectTransform) order2Transform).anchoredPosition3D = ServiceCenter.Instance.playerData.mapOrderData.vOrder2Position + new Vector3(0, 65, 0);
			((RectTransform) mapContent.Find ("Button2")).anchoredPosition3D = ServiceCenter.Instance.playerData.mapOrderData.vOrder2Position;
			order2Transform.DOMoveY (0.25f, 0.6f).SetRelative ().SetLoops (-1, LoopType.Yoyo).SetDelay (0.1f);

			var customerID = ServiceCenter.Instance.playerData.mapOrderData.order2Data.customerId;
			order2Transform.Find ("Avatar").GetComponent<Image> ().sprite = FactorySceneUI.Instance.customerDataScriptable.customerInfos[customerID - 1].avatar;

			if (ServiceCenter.Instance.playerData.currentInListOrder == 2 && ServiceCenter.Instance.playerData.factoryOrderDatas [0].id != ServiceCenter.Instance.playerData.mapOrderData.order2Data.id)
			{
				prevTutorial = true;
			}
		}
		else
		{
			order2Transform.gameObject.SetActive (false);
			((RectTransform) mapContent.Find ("Button2")).anchoredPosition3D = new Vector3 (5000, 0, 0);
		}

		if (ServiceCenter.Instance.playerData.mapOrderData.order3Data != null)
		{
			order3Transform.gameObject.SetActive (true);
			order3Transform.DOKill ();
			((RectTransform) order3Transform).anchoredPosition3D = ServiceCenter.Instance.playerData.mapOrderData.vOrder3Position + new Vector3(0, 65, 0);
			((RectTransform) mapContent.Find ("Button3")).anchoredPosition3D = ServiceCenter.Instance.playerData.mapOrderData.vOrder3Position;
			order3Transform.DOMoveY (0.25f, 0.6f).SetRelative ().SetLoops (-1, LoopType.Yoyo).SetDelay (0.2f);

			var customerID = ServiceCenter.Instance.playerData.mapOrderData.order3Data.customerId;
			order3Transform.Find ("Avatar").GetComponent<Image> ().sprite = FactorySceneUI.Instance.customerDataScriptable.customerInfos[customerID - 1].avatar;

			if (ServiceCenter.Instance.playerData.currentInListOrder == 3 && ServiceCenter.Instance.playerData.factoryOrderDatas [0].id != ServiceCenter.Instance.playerData.mapOrderData.order3Data.id)
			{
				prevTutorial = true;
			}
		}
		else
		{
			order3Transform.gameObject.SetActive (false);
			((RectTransform) mapContent.Find ("Button3")).anchoredPosition3D = new Vector3 (5000, 0, 0);
		}

		// A currentInListOrder of 1, 2 or 3 enables only that slot. Any other value, such as the 0
		// set on first opening, enables each slot that is not cancelled.
		if (ServiceCenter.Instance.playerData.currentInListOrder == 1)
		{
			order1Transform.GetComponent<Button> ().interactable = true;
			order2Transform.GetComponent<Button> ().interactable = false;
			order3Transform.GetComponent<Button> ().interactable = false;
		}
		else if (ServiceCenter.Instance.playerData.currentInListOrder == 2)
		{
			order1Transform.GetComponent<Button> ().interactable = false;
			order2Transform.GetComponent<Button> ().interactable = true;
			order3Transform.GetComponent<Button> ().interactable = false;
		}
		else if (ServiceCenter.Instance.playerData.currentInListOrder == 3)
		{
			order1Transform.GetComponent<Button> ().interactable = false;
			order2Transform.GetComponent<Button> ().interactable = false;
			order3Transform.GetComponent<Button> ().interactable = true;
		}
		else
		{
			order1Transform.GetComponent<Button> ().interactable = !ServiceCenter.Instance.playerData.mapOrderData.order1Cancelled;
			order2Transform.GetComponent<Button> ().interactable = !ServiceCenter.Instance.playerData.mapOrderData.order2Cancelled;
			order3Transform.GetComponent<Button> ().interactable = !ServiceCenter.Instance.playerData.mapOrderData.order3Cancelled;
		}

		if (prevTutorial)
		{
			order1Transform.GetComponent<Button> ().interactable = true;
			order2Transform.GetComponent<Button> ().interactable = true;
			order3Transform.GetComponent<Button> ().interactable = true;
		}
	}

	/// <summary>
	/// Collapses the expanded view first by invoking the unexpand button's click. It then slides
	/// the panel out and deactivates it only after the 0.6 s tween completes.
	/// </summary>
	public void ClosePopup ()
	{
		SoundManager.Instance.PlaySoundEfx (SoundManager.Instance.buttonSound);

		if (unexpandButton.IsActive ())
		{
			unexpandButton.onClick.Invoke ();
		}

		firstChild.DOAnchorPosX (-950, 0.6f).OnComplete (() =>
		{
			gameObject.SetActive (false);
		});

		SoundManager.Instance.PlaySoundEfx (SoundManager.Instance.popupSound);
	}

	public void ShowOrder ()
	{
		SoundManager.Instance.PlaySoundEfx (SoundManager.Instance.buttonSound);

		var currentOrder = ServiceCenter.Instance.playerData.currentMapOrder;
		if (orderPreviewPopup)
		{
			// Slot 0 is passed here; ShowOrder1 to ShowOrder3 pass the slot numbers that the
			// confirm handler later reads back as orderID.
			orderPreviewPopup.ShowPopup (0);
		}
	}

	public void ShowOrder1 ()
	{
		SoundManager.Instance.PlaySoundEfx (SoundManager.Instance.buttonSound);

		if (orderPreviewPopup)
		{
			orderPreviewPopup.ShowPopup (1);
		}
	}

	public void ShowOrder2 ()
	{
		SoundManager.Instance.PlaySoundEfx (SoundManager.Instance.buttonSound);

		if (orderPreviewPopup)
		{
			orderPreviewPopup.ShowPopup (2);
		}
	}

	public void ShowOrder3 ()
	{
		SoundManager.Instance.PlaySoundEfx (SoundManager.Instance.buttonSound);

		if (orderPreviewPopup)
		{
			orderPreviewPopup.ShowPopup (3);
		}
	}

	/// <summary>
	/// No unspent tier gives the first message. A prestige count of 2, 5 or 8, which is the last
	/// step of a stage, gives the move message; for example, fame 35 with prestige 2 gives 3 &gt; 2
	/// and 2 % 3 = 2. Any other count gives the expand message.
	/// </summary>
	public void ShowInfo()
	{
		if (ServiceCenter.Instance.playerData.fameCount / 10 <= ServiceCenter.Instance.playerData.prestigeCount)
		{
			infoText.text = "Complete more Delivery Orders to Expand!";
		}
		else if(ServiceCenter.Instance.playerData.prestigeCount % 3 == 2)
		{
			infoText.text = "Move to new city to Enhance your Delivery Orders";
		}
		else
		{
			infoText.text = "Expand to Enhance your Delivery Orders";
		}

		infoText.transform.parent.gameObject.SetActive (true);
		// Each call starts its own sequence that hides the text two seconds later.
		DOTween.Sequence ().AppendInterval (2).AppendCallback (() =>
	    {
			infoText.transform.parent.gameObject.SetActive (false);
		});
	}

	public void ShowEnhance()
	{
		SoundManager.Instance.PlaySoundEfx (SoundManager.Instance.buttonSound);

		if (prestigePopup)
		{
			// The string passed in is the mode that prestigePopup is opened with; ShowPrestige
			// passes the other one.
			prestigePopup.ShowPopup ("Enhance");
		}
	}

	public void ShowPrestige()
	{
		SoundManager.Instance.PlaySoundEfx (SoundManager.Instance.buttonSound);

		if (prestigePopup)
		{
			prestigePopup.ShowPopup ("Move to new City");
		}
	}

	/// <summary>
	/// Replaces all three orders and restarts the one-hour free-refresh timer. If no ids are
	/// available, the old orders stay, but their cancelled flags and the timer are still reset.
	/// </summary>
	private void RefreshNewOrder()
	{
		// Decor ids are 1-based because CreateOrderDataFromID reads orderDecors[orderId - 1], so
		// this count is the largest valid id.
		var maxOrder = FactorySceneUI.Instance.orderDecorScriptable.orderDecors.Count;

		var range0 = new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20 };
		var range1 = new[] { 2, 6, 12, 18, 22, 24, 26, 28, 30, 32 };
		var range2 = new[] { 2, 10, 20, 24, 28, 32, 34, 36, 38, 40 };
		var range3 = new[] { 4, 16, 24, 30, 34, 38, 42, 44, 46, 48 };
		var range4 = new[] { 6, 20, 28, 36, 42, 46, 50, 52, 54, 56 };
		var range5 = new[] { 8, 24, 34, 38, 46, 50, 55, 58, 60, 62 };
		var range6 = new[] { 10, 26, 34, 40, 46, 52, 58, 62, 66, 70 };
		var range7 = new[] { 12, 30, 38, 46, 55, 60, 65, 70, 72, 74 };
		var range8 = new[] { 14, 30, 40, 50, 60, 70, 75, 77, 79, 82 };

		var ranges = new List<int[]> ()
		{
			range0,
			range1,
			range2,
			range3,
			range4,
			range5,
			range6,
			range7,
			range8,
		};

		// One table per prestige level; prestige 9 and above keep using the last table.
		var range = ranges [ranges.Count - 1];
		if (ServiceCenter.Instance.playerData.prestigeCount < ranges.Count)
		{
			range = ranges [ServiceCenter.Instance.playerData.prestigeCount];
		}

		// The ids drawn lie strictly between range[currentMapOrder - 1] and range[currentMapOrder
		// + 1]. With range0 and currentMapOrder 3, range0[2] is 6, so
		// prevIndex is 7 and nextIndex is range0[4] - 1 = 9, giving ids 7 to 9.
		var prevIndex = 0;
		var nextIndex = 0;
		// Past the end of the table, the lower bound continues from the last entry plus 1 and
		// rises by 2 per step beyond it. For range0 with currentMapOrder 12: 21, then plus one
		// step, giving 23.
		if (ServiceCenter.Instance.playerData.currentMapOrder - 1 >= range.Length)
		{
			prevIndex = range [range.Length - 1] + 1;
			for (int i = range.Length; i < ServiceCenter.Instance.playerData.currentMapOrder - 1; ++i)
			{
				prevIndex += 2;
			}
		}
		else if (ServiceCenter.Instance.playerData.currentMapOrder - 1 < 0)
		{
			prevIndex = 1;
		}
		else
		{
			prevIndex = range [ServiceCenter.Instance.playerData.currentMapOrder - 1] + 1;
		}

		// Past the end, the upper bound is the last entry minus 1 plus 2 per step, capped at
		// maxOrder. For range0 with currentMapOrder 9: 19 with no steps, while prevIndex is
		// range0[8] + 1 = 19, so exactly one id is available.
		if (ServiceCenter.Instance.playerData.currentMapOrder + 1 >= range.Length)
		{
			nextIndex = range [range.Length - 1] - 1;
			for (int i = range.Length; i < ServiceCenter.Instance.playerData.currentMapOrder + 1; ++i)
			{
				nextIndex += 2;
			}

			if (nextIndex > maxOrder)
			{
				nextIndex = maxOrder;
			}
		}
		else {
			nextIndex = range [ServiceCenter.Instance.playerData.currentMapOrder + 1] - 1;
		}

		// The ids are inclusive; the list is empty whenever prevIndex exceeds nextIndex, since
		// only the upper bound is capped.
		var listNumber = new List<int>();
		for (int i = prevIndex; i <= nextIndex; ++i)
		{
			listNumber.Add (i);
		}

		if (listNumber.Count > 0)
		{
			// Each drawn id is removed from the list, so the three orders never share an id. Slots
			// 2 and 3 are filled only while ids remain, and are emptied otherwise.
			var index = Random.Range (0, listNumber.Count);
			var orderId = listNumber [index];
			listNumber.RemoveAt (index);
			ServiceCenter.Instance.playerData.mapOrderData.order1Data = CreateOrderDataFromID (orderId);
			// The out argument writes the chosen map number straight into the order.
			ServiceCenter.Instance.playerData.mapOrderData.vOrder1Position = GetPosition (out ServiceCenter.Instance.playerData.mapOrderData.order1Data.map);
			ServiceCenter.Instance.playerData.mapOrderData.order2Data = null;
			ServiceCenter.Instance.playerData.mapOrderData.order3Data = null;

			if (listNumber.Count > 0)
			{
				index = Random.Range (0, listNumber.Count);
				orderId = listNumber [index];
				listNumber.RemoveAt (index);
				ServiceCenter.Instance.playerData.mapOrderData.order2Data = CreateOrderDataFromID (orderId);
				ServiceCenter.Instance.playerData.mapOrderData.vOrder2Position = GetPosition (out ServiceCenter.Instance.playerData.mapOrderData.order2Data.map);
				// Draws are repeated until the markers are at least 70 units apart. The loop has
				// no attempt limit, so the colliders must admit points that far apart.
				while ((ServiceCenter.Instance.playerData.mapOrderData.vOrder2Position - ServiceCenter.Instance.playerData.mapOrderData.vOrder1Position).magnitude < 70)
				{
					ServiceCenter.Instance.playerData.mapOrderData.vOrder2Position = GetPosition (out ServiceCenter.Instance.playerData.mapOrderData.order2Data.map);
				}
			}
			if (listNumber.Count > 0)
			{
				index = Random.Range (0, listNumber.Count);
				orderId = listNumber [index];
				listNumber.RemoveAt (index);
				ServiceCenter.Instance.playerData.mapOrderData.order3Data = CreateOrderDataFromID (orderId);
				ServiceCenter.Instance.playerData.mapOrderData.vOrder3Position = GetPosition (out ServiceCenter.Instance.playerData.mapOrderData.order3Data.map);

				while ((ServiceCenter.Instance.playerData.mapOrderData.vOrder3Position - ServiceCenter.Instance.playerData.mapOrderData.vOrder1Position).magnitude < 70 ||
				       (ServiceCenter.Instance.playerData.mapOrderData.vOrder3Position - ServiceCenter.Instance.playerData.mapOrderData.vOrder2Position).magnitude < 70)
				{
					ServiceCenter.Instance.playerData.mapOrderData.vOrder3Position = GetPosition (out ServiceCenter.Instance.playerData.mapOrderData.order3Data.map);
				}
			}

			gemRefreshButton.interactable = true;
		}
		else
		{
			// With no ids left a paid refresh could not change anything, so the gem button is
			// locked.
			gemRefreshButton.interactable = false;
		}

		ServiceCenter.Instance.playerData.mapOrderData.order1Cancelled = false;
		ServiceCenter.Instance.playerData.mapOrderData.order2Cancelled = false;
		ServiceCenter.Instance.playerData.mapOrderData.order3Cancelled = false;

		// The deadline is stored as local-time text, which ShowPopup and CountDown parse back.
		DateTime futureTime = DateTime.Now.AddHours (1.0);
		ServiceCenter.Instance.playerData.mapOrderData.timeRemaining = futureTime.ToString();

		// A countdown still running to an earlier deadline stops, so only the new one unlocks
		// the free refresh.
		StopAllCoroutines ();
		StartCoroutine (CountDown ());
		freeRefreshButton.interactable = false;
	}

	/// <summary>
	/// Counts down from the stored deadline, rewriting the label about once a second. The last wait
	/// is shortened to the time remaining, so the button unlocks at the deadline itself.
	/// </summary>
	private IEnumerator CountDown()
	{
		var timerText = freeRefreshButton.GetComponentInChildren<Text> ();

		DateTime dt = DateTime.Parse (ServiceCenter.Instance.playerData.mapOrderData.timeRemaining);
		for (TimeSpan ts = dt.Subtract (DateTime.Now); ts.TotalSeconds > 0; ts = dt.Subtract (DateTime.Now))
		{
			var waitTime = Mathf.Min ((float) ts.TotalSeconds, 1f);
			// ts.Minutes drops whole hours, which is enough because RefreshNewOrder sets the
			// deadline at most one hour ahead.
			timerText.text = "Get Free\n" + String.Format ("{0:D2}:{1:D2}", ts.Minutes, ts.Seconds);
			yield return new WaitForSeconds (waitTime);
		}

		timerText.text = "Get Free";
		freeRefreshButton.interactable = true;
	}

	/// <summary>
	/// Builds one order from decor entry orderId - 1. Each call increments prevOrderId and uses the
	/// new value as the order id.
	/// </summary>
	private FactoryOrderData CreateOrderDataFromID(int orderId)
	{
		var orderData = new FactoryOrderData ();
		var orderDecor = FactorySceneUI.Instance.orderDecorScriptable.orderDecors [orderId - 1];
		// Integer Random.Range excludes its maximum, so customerId is 1 to 10 and houseValue is 10
		// to 50.
		orderData.customerId = Random.Range (0, 10) + 1;
		orderData.id = ServiceCenter.Instance.playerData.prevOrderId += 1;
		orderData.houseValue = Random.Range(10, 51);
		orderData.roomName = orderDecor.roomName;

		var theme = 0;
		// The theme is the number in brackets on the first decor's name, so "Sofa(3)" gives 3; a
		// missing or non-numeric bracket gives 0.
		var itemId = orderDecor.decors [0].decor;
		var left = itemId.IndexOf ('(');
		var right = itemId.IndexOf (')');
		if (left > -1 && right > -1 && right > left)
		{
			var itemName = itemId.Substring (0, left);
			if (!int.TryParse (itemId.Substring (left + 1, right - left - 1), out theme))
			{
				theme = 0;
			}
		}
		orderData.theme = theme;
		orderData.description = orderDecor.description;

		orderData.factoryOrderTaskDatas = new List<FactoryOrderTaskData>();

		var totalGold = 0d;

		// The gem reward is 60 to 79 and the booster index is 1 to 4.
		var gemGet = Random.Range (60, 80);

		var boosterIndex = Random.Range (1, 5);
		var boosterName = "Booster_" + boosterIndex + ".1";

		var listReward = new List<int>()
		{
			1, 2, 3
		};
		// One of the three reward kinds is dropped at random, so each order pays exactly two of
		// coin, gems and booster.
		listReward.RemoveAt (Random.Range (0, listReward.Count));

		// Four to six decors are kept: random indices are removed until numOfDecor remain, in
		// their original order. An entry with fewer decors keeps all of them.
		var numOfDecor = Random.Range (4, 7);

		var decorIndices = new List<int> ();

		for (int i = 0; i < orderDecor.decors.Length; ++i)
		{
			decorIndices.Add (i);
		}

		for (int i = 0; i < orderDecor.decors.Length - numOfDecor; ++i)
		{
			decorIndices.RemoveAt (Random.Range (0, decorIndices.Count));
		}

		for (int j = 0; j < decorIndices.Count; ++j)
		{
			var taskData = new FactoryOrderTaskData ();
			var decor = orderDecor.decors [decorIndices [j]];

			var taskItemId = taskData.itemId = decor.decor;
			left = taskItemId.IndexOf ('(');
			right = taskItemId.IndexOf (')');
			var itemRealId = taskItemId;

			if (left > -1 && right > -1 && right > left)
			{
				// Strips the bracketed suffix, so "Sofa(3)" gives "Sofa"; names without brackets
				// are kept whole.
				itemRealId = taskItemId.Substring (0, left);
			}
			taskData.itemRealId = itemRealId;
			// One amount per factory machine index. decor.factors and factoryMachines need at
			// least eight entries, and slots with a factor of 0 or less stay 0.
			var materials = new double[ 8 ];
			for (int i = 0; i < materials.Length; ++i)
			{
				if (decor.factors[i] > 0)
				{
					// For example, factor 5, a roll of 20 and fame 17 give 5 + 30 + 20 + 7 * 40 +
					// 170 = 505. This number scales the machine's revenue per unit of duration.
					float randomFactor = decor.factors [i] + 30 + Random.Range (0, 70) + (ServiceCenter.Instance.playerData.fameCount % 10) * 40 + (ServiceCenter.Instance.playerData.fameCount) * 10;
					materials [i] = FactoryManager.Instance.factoryMachines [i].GetCurrentRevenueNonBoosterClamp1 () / FactoryManager.Instance.factoryMachines [i].GetCurrentDurationClamp1 () * randomFactor;
				}
			}

			taskData.materials = materials;
			orderData.factoryOrderTaskDatas.Add (taskData);

			var currentGold = 0d;
			for (int i = 0; i < taskData.materials.Length; ++i)
			{
				// Each material amount is converted to gold through its per-material factor, and
				// the results are summed.
				currentGold += taskData.materials [i] * FactorySceneUI.Instance.materialGoldFactors [i];
			}

			totalGold += currentGold;
		}

		// The gold total is scaled by prestigeX and by 5 but is paid out only when the coin reward
		// survived the draw.
		totalGold = totalGold * ServiceCenter.Instance.playerData.prestigeX;
		totalGold = totalGold * 5;

		if (listReward.Contains (1))
		{
			orderData.coin = totalGold;
		}
		if (listReward.Contains (2))
		{
			orderData.gem = gemGet;
		}
		if (listReward.Contains (3))
		{
			orderData.booster = boosterName;
		}

		orderData.shipping = true;

		return orderData;
	}

	/// <summary>
	/// prestigeCount / 3 picks the stage. Stage 0 uses only map 1, stage 1 picks map 2 or map 1
	/// with equal chance, and stage 2 and above pick among maps 3, 2 and 1 with equal chance. The
	/// point is drawn from the first triangle of a random collider's local points.
	/// </summary>
	private Vector3 GetPosition(out int map)
	{
		Vector3 result = Vector3.zero;

		var mapIndex = ServiceCenter.Instance.playerData.prestigeCount / 3;

		if (mapIndex == 0)
		{
			var colliderIndex = Random.Range (0, map1Collider2Ds.Length);
			var points = map1Collider2Ds [colliderIndex].points;
			result = GetPointInTriangle (points[0], points[1], points[2]);

			map = 1;
		}
		else if (mapIndex == 1)
		{
			var mapNumber = Random.Range (0, 2);
			if (mapNumber == 0)
			{
				var colliderIndex = Random.Range (0, map2Collider2Ds.Length);
				var points = map2Collider2Ds [colliderIndex].points;
				result = GetPointInTriangle (points[0], points[1], points[2]);
				map = 2;
			}
			else
			{
				var colliderIndex = Random.Range (0, map1Collider2Ds.Length);
				var points = map1Collider2Ds [colliderIndex].points;
				result = GetPointInTriangle (points[0], points[1], points[2]);
				map = 1;
			}
		}
		else
		{
			var mapNumber = Random.Range (0, 3);
			if (mapNumber == 0)
			{
				var colliderIndex = Random.Range (0, map3Collider2Ds.Length);
				var points = map3Collider2Ds [colliderIndex].points;
				result = GetPointInTriangle (points[0], points[1], points[2]);
				map = 3;
			}
			else if (mapNumber == 1)
			{
				var colliderIndex = Random.Range (0, map2Collider2Ds.Length);
				var points = map2Collider2Ds [colliderIndex].points;
				result = GetPointInTriangle (points[0], points[1], points[2]);
				map = 2;
			}
			else
			{
				var colliderIndex = Random.Range (0, map1Collider2Ds.Length);
				var points = map1Collider2Ds [colliderIndex].points;
				result = GetPointInTriangle (points[0], points[1], points[2]);
				map = 1;
			}
		}

		return result;
	}

	/// <summary>
	/// Draws a uniform point in the triangle. A random point in the parallelogram spanned by the
	/// two edges is mirrored back when it falls outside the triangle; for example, (0.7, 0.6) has a
	/// sum of at least 1 and becomes (0.3, 0.4).
	/// </summary>
	private static Vector3 GetPointInTriangle(Vector3 a, Vector3 b, Vector3 c)
	{
		Vector3 edgeAB = b - a;
		Vector3 edgeAC = c - a;

		Vector2 pointInParallelogram = new Vector2 (Random.Range (0, 1f), Random.Range (0, 1f));
		if (pointInParallelogram.x + pointInParallelogram.y >= 1)
		{
			pointInParallelogram.x = 1 - pointInParallelogram.x;
			pointInParallelogram.y = 1 - pointInParallelogram.y;
		}

		return a + edgeAB * pointInParallelogram.x + edgeAC * pointInParallelogram.y;
	}
}
