/*
 * Drives the factory screen's HUD and order board: gold, gems, house value and booster badges,
 * plus the random one-item orders and the copied map order that share the task slots under
 * taskContent. The two views are switched by playerData.isViewOrder. ShowOrderInfo draws the
 * stored map order and ShowRandOrderInfo draws the random orders. A looping DOTween sequence built
 * in Start tries to add a random order every ten seconds and shows a countdown in the last slot.
 * Clicking a slot opens the material popup, where RefreshPopup wires Finish (craft a map-order
 * task) or Claim (pay out a random order) and spends materials from playerData. TrackingService
 * callbacks registered in Start and removed in OnDestroy redraw the active view and animate the
 * counters when material, gold, house value or gems change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using Spine.Unity;
using UnityEngine.U2D;

/// <summary>
/// One instance per scene, reachable through Instance; Awake destroys any later copy. Order,
/// currency and material state is not kept here. It is read from and written to
/// ServiceCenter.Instance.playerData, so every redraw method rebuilds its view from that data.
/// </summary>
public class FactorySceneUI : MonoBehaviour
{
	/// <summary>
	/// Set by the first Awake and cleared only by that same instance in OnDestroy; a copy destroyed
	/// in Awake never touches it.
	/// </summary>
	private static FactorySceneUI _instance;

	public static FactorySceneUI Instance
	{
		get
		{
			return _instance;
		}
	}

	/// <summary>
	/// Used here only through ParseToString, which formats every gold, coin and material number
	/// shown on screen.
	/// </summary>
	public TemplateList templateList;
	/// <summary>
	/// Avatars are looked up at customerInfos[customerId - 1], so customer ids are 1-based;
	/// CreateAllNewRandomOrder draws them from 1 to 10.
	/// </summary>
	public CustomerDataScriptable customerDataScriptable;
	public OrderDecorScriptable orderDecorScriptable;
	/// <summary>
	/// Supplies the per-room sprite name postfixes that GetDecorSprite appends for themes 0 to 3.
	/// </summary>
	public DecorMaterialScriptable decorMaterialScriptable;
	public UpgradeFactoryToMachine upgradeFactoryToMachine;
	public AchievementScriptable achievementScriptable;

	/// <summary>
	/// Indexed by material slot 0 to 7, the same index used by every task's materials array and by
	/// playerData.material.materials.
	/// </summary>
	public Sprite[] materialSprites = new Sprite[8];
	/// <summary>
	/// Multiplies the summed production rate in CreateAllNewRandomOrder before it is compared with
	/// the next machine's unlock cost, so a larger value lets orders ask for the next material
	/// sooner.
	/// </summary>
	public float goldPerSecFactor = 1;
	/// <summary>
	/// Per-slot weight used twice: as the coin a random order pays per unit of that material, and
	/// as the weight of each machine's gold per second. Example: 7 units of slot 0 with factor 1
	/// pay 7 coins before prestige.
	/// </summary>
	public float[] materialGoldFactors = new float[]{1,1,1,1,1,1,1,1};

	public Image nonOrderImage;
	public Image orderInfoAvatar;
	public Button getNewOrder;
	public Text orderInfoCoinText;
	public Text orderInfoHouseValueText;
	public Button orderInfoClaimButton;
	public Button orderInfoShippingButton;
	public GameObject orderInfoFinishCheck;
	public Button orderQuitButton;
	public CircularScrollView orderView;
	/// <summary>
	/// Replaced in Start by orderView.transform. Its children are found by the name "Order_" plus
	/// the order id to toggle finish checks and claim buttons.
	/// </summary>
	public Transform orderContent;
	/// <summary>
	/// Every child except the last is a task slot filled by ShowOrderInfo or ShowRandOrderInfo. The
	/// last child is the waiting-timer template that the generation sequences show with a
	/// countdown. Loops therefore stop at childCount - 1.
	/// </summary>
	public Transform taskContent;
	public RectTransform orderInfoPanel;
	public Text[] materialTexts;
	public GameObject materialPopup;
	public Text taskNumberText;
	public Text orderNumberText;

	public PowerBar housevalueBar;
	public Text houseValueText;
	public Text goldText;
	public Text gemText;
	public Text storageText;
	public GameObject orderTaskPref;
	public GameObject orderPref;

	public GameObject newMachinePopup;
	public GameObject upgradeMachinePopup;
	public Image newMachineImage;
	public Text newMachineNameText;
	public Text newMachineCostText;
	public Text upgradeMachineCostText;
	public Button newMachineConfirmButton;
	public Button newMachineCloseButton;
	public Button upgradeMachineConfirmButton;
	public Button upgradeMachineCloseButton;
	public SkeletonGraphic[] upgradeMachineSkeletons;
	public GameObject upgradeMachineExpFx;
	public Image machineUpgradeImage;
	public Text machineUpgradeNameText;
	public Image materialUpgradeImage;
	public Text machineLevelText;
	public Text nextMachineLevelText;
	public Text machineCurrentSpeedText;
	public Text machineNextSpeedText;
	public Text machineCurrentOutputText;
	public Text machineNextOutputText;
	public Text machineCurrentExpText;
	public PowerBar2 machineLevelBar;
	public ParticleSystem upgradeMachineNewSkinFx;

	public CraftDecorPopup craftDecorPopup;
	public ShippingPopup shippingPopup;
	public StoragePopup storagePopup;

	public GameObject fxclaimcoin;
	public GameObject fxclaimhousevalue;

	public GameObject factoryUpgradeArrow;

	public GameObject restorePopup;
	public Button restoreButton;
	public Button newButton;

	public Button showBoosterButton;
	public GameObject boosterPlus;
	public Text booster1ValueText;
	public Text booster3ValueText;
	public Text booster4ValueText;
	public Text boosterTimerText;

	public Transform characterMax;
	public Transform tutorialCustomer;
	public Transform tutorialBooster;

	public LevelUpPopup levelUpPopup;

	/// <summary>
	/// Rewritten every second by CheckBoosters; true while at least one active booster id starts
	/// with "Booster_3.".
	/// </summary>
	[HideInInspector]
	public bool IsBoostCraft;

	/// <summary>
	/// Start-up positions of the two avatar images; switching views swaps the images between these
	/// two points with DOMove.
	/// </summary>
	private Vector3 vNonOrderOrg;
	private Vector3 vAvatarOrg;

	/// <summary>
	/// Running countdown coroutines keyed "Order_{id}_Task_{index}", so redrawing a view does not
	/// start a second timer for the same task. Each coroutine's callback removes its own key when
	/// the countdown ends.
	/// </summary>
	private Dictionary<string, Coroutine> buildTimeCors = new Dictionary<string, Coroutine>();

	private List<Button> orderButtons = new List<Button>();
	private List<GameObject> orderSelecteds = new List<GameObject>();

	/// <summary>
	/// newRanOrderSequence is the endless ten-second generation loop built in Start.
	/// tempRanOrderSequence is the four-loop one-second variant from Generate5678RandOrder1Second.
	/// </summary>
	private Sequence newRanOrderSequence, tempRanOrderSequence;
	/// <summary>
	/// Non-null while a countdown is being written into the waiting template; the sequences' update
	/// callbacks read null as "no countdown shown".
	/// </summary>
	private Text orderWaitingTimerText;

	/// <summary>
	/// House value levels at which the map button, the garden upgrade button and the booster button
	/// appear; checked in Start and again on each house value change.
	/// </summary>
	private int openMapUnlock = 5;
	private int upgradeGardenUnlock = 6;
	private int boosterUnlock = 5;

	/// <summary>
	/// View flag as seen on the previous sequence update, so the update callback can notice a
	/// switch between order view and random view.
	/// </summary>
	private bool prevViewOrder;
	/// <summary>
	/// Realtime at the start of the current generation cycle; subtracted from the cycle length to
	/// resume the countdown after a view switch.
	/// </summary>
	private float cycleStartTime;
	/// <summary>
	/// Wall-clock moment at which the current cycle's countdown reaches zero.
	/// </summary>
	private DateTime waitingTimer;

	private TrackingService trackingService;

	/// <summary>
	/// Raycasts a pointer event at the mouse position against all UI raycasters of the current
	/// EventSystem. It reuses the results list after clearing it and reports whether anything was
	/// hit.
	/// </summary>
	private bool IsPointerOverUIObject()
	{
		PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
		eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		results.Clear();
		EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
		return results.Count > 0;
	}

	/// <summary>
	/// Id of the order drawn by ShowOrderInfo; 0 means none, and ClaimOrder returns at once for 0.
	/// </summary>
	int currentOrderShow;
	/// <summary>
	/// Task whose material popup is open. OnMaterialChanged refreshes the popup only while this is
	/// set, and HideMaterialPopup clears it.
	/// </summary>
	FactoryOrderTaskData currentTaskShow;
	int nShippingOrderMin = 3;
	public GameObject openMapButton;
	public GameObject gardenUpgradeButton;
	public GameObject avatarFirstOrder;
	public GameObject achievementButton;
	public GameObject settingPopup;
	public GameObject musicOnButton;
	public GameObject musicOffButton;
	public GameObject soundOnButton;
	public GameObject soundOffButton;
	public Button facebookLoginButton;

	public GameObject materialUnlockPanel;
	public GameObject nonOrderMaterialNotice;
	public GameObject orderMaterialNotice;
	public GameObject achievementNotice;
	private List<RaycastResult> results = new List<RaycastResult>();
	public GameObject storyGameobject;
	public MapPopup mapPopup;

	/// <summary>
	/// Set only on a duplicate destroyed in Awake, so its OnDestroy skips cleanup. That copy never
	/// ran Start, so it has no tracking callbacks or sequence to release, and it must not clear the
	/// live instance.
	/// </summary>
	private bool bSkipDestroy;
	/// <summary>
	/// Upper bound on random orders and on filled task slots; also the base of the nOrderMax - 3
	/// limit on orders that ask for the next machine's material.
	/// </summary>
	private int nOrderMax = 6;
	/// <summary>
	/// Index of the task slot whose popup is open, or -1 when none; HideMaterialPopup only animates
	/// when it is not -1.
	/// </summary>
	private int prevTaskSelect = -1;

	/// <summary>
	/// Keeps the first instance; a later copy flags itself and destroys its GameObject so the
	/// existing one keeps serving Instance.
	/// </summary>
	void Awake()
	{
		if (_instance != null && _instance != this)
		{
			bSkipDestroy = true;
			Destroy(this.gameObject);
			return;
		}
		_instance = this;
	}

	// Use this for initialization
	void Start()
	{
		// Registers the four redraw callbacks first, so later changes to material, gold, house
		// value and gems reach this screen; OnDestroy removes the same four.
		trackingService = ServiceCenter.Instance.GetService<TrackingService>();

		trackingService.AddTracking(ServiceCenter.Instance.playerData.material, OnMaterialChanged);
		trackingService.AddTracking(ServiceCenter.Instance.playerData.gold, OnGoldChanged);
		trackingService.AddTracking(ServiceCenter.Instance.playerData.houseValue, OnHouseValueChanged);
		trackingService.AddTracking(ServiceCenter.Instance.playerData.gem, OnGemChanged);

		// 0 means no order is selected for shipping; ClaimOrder sets it when a shipping order is
		// sent.
		ServiceCenter.Instance.playerData.currentSelectOrder = 0;

		if (TutorialManager.Instance)
		{
			TutorialManager.Instance.tutorialCamera = Camera.main;
		}

		// The shipping button always claims whatever order ShowOrderInfo last drew, read from
		// currentOrderShow at click time.
		orderInfoShippingButton.onClick.AddListener(
			() => {
				ClaimOrder(currentOrderShow);
			}
		);

		// Hides every slot, including the waiting template, before either view is drawn, so no
		// slot from the scene layout shows stale content.
		for (int i=0; i<taskContent.childCount; ++i) {
			taskContent.GetChild(i).gameObject.SetActive(false);
		}


		orderContent = orderView.transform;
		// Captured before any tween runs, so these stay fixed targets for every later swap between
		// the two images.
		vNonOrderOrg = nonOrderImage.transform.position;
		vAvatarOrg = orderInfoAvatar.transform.position;
		getNewOrder.transform.position = vAvatarOrg;

		// Restores the view the player left. Order view draws the first stored map order, then
		// swaps the two images so the avatar sits in the front spot.
		if (ServiceCenter.Instance.playerData.isViewOrder)
		{
			orderInfoAvatar.gameObject.SetActive(true);
			getNewOrder.gameObject.SetActive(false);
			nonOrderImage.gameObject.SetActive(ServiceCenter.Instance.playerData.currentInListOrder>0);
			// Only index 0 does anything, so only the first stored map order is drawn.
			for (int i = 0; i < ServiceCenter.Instance.playerData.factoryOrderDatas.Count; ++i)
			{
				var order = ServiceCenter.Instance.playerData.factoryOrderDatas[i];
				if (i == 0)
				{
					ShowOrderInfo(order.id);
				}
			}
			nonOrderImage.transform.DOMove(vAvatarOrg, 0.5f);
			orderInfoAvatar.transform.DOMove(vNonOrderOrg, 0.5f);
		}
		else
		{
			orderInfoAvatar.gameObject.SetActive(ServiceCenter.Instance.playerData.currentInListOrder>0);
			getNewOrder.gameObject.SetActive(ServiceCenter.Instance.playerData.currentInListOrder<=0);
			nonOrderImage.gameObject.SetActive(true);


			// A player who has no random orders but may generate them gets one at once instead of
			// waiting for the first ten-second cycle.
			if (ServiceCenter.Instance.playerData.randOrderDatas.Count == 0 && ServiceCenter.Instance.playerData.canGenerateOrder) {
				ServiceCenter.Instance.playerData.prevRandOrderId++;
				CreateAllNewRandomOrder(ServiceCenter.Instance.playerData.prevRandOrderId);

				ShowRandOrderInfo();
			}

			for (int i = 0; i < ServiceCenter.Instance.playerData.factoryOrderDatas.Count; ++i)
			{
				var order = ServiceCenter.Instance.playerData.factoryOrderDatas[i];
				if (i == 0)
				{
					// The avatar shows the first map order's customer even in random view, ready
					// for a switch to order view.
					orderInfoAvatar.sprite = customerDataScriptable.customerInfos[order.customerId - 1].avatar;
				}
			}
		}

		// prevTaskSelect is still -1 here, so this only clears popup state, with no animation or
		// sound.
		HideMaterialPopup();
		// Calls each callback once so text, bars and notices match the loaded data before any
		// change arrives.
		OnMaterialChanged();
		OnGoldChanged();
		OnHouseValueChanged();
		OnGemChanged();

		prevViewOrder = ServiceCenter.Instance.playerData.isViewOrder;
		float timer = 10;
		// Endless cycle of three steps. A start callback shows the countdown template if a slot is
		// free. A ten-second interval follows, during which OnUpdate keeps the countdown current.
		// An end callback then adds a random order.
		newRanOrderSequence = DOTween.Sequence()
			.AppendCallback(
				() => {
					// Stamps the cycle start so the update callback can work out how much of the
					// ten seconds is left after a view switch.
					cycleStartTime = Time.realtimeSinceStartup;
					if (ServiceCenter.Instance.playerData.isViewOrder) {
						orderWaitingTimerText = null;
					}
					else
					{
						// Counts filled task slots from the front and stops at the first inactive
						// one, relying on both views filling slots in order without gaps.
						int n = 0;
						for (int i=0; i<taskContent.childCount-1; ++i) {
							if (taskContent.GetChild(i).gameObject.activeSelf) {
								n++;
							}
							else {
								break;
							}
						}

						// With room for another order, the template slot is shown and its first
						// child's Text receives the countdown; otherwise the template is hidden
						// and the countdown stops.
						if (n<nOrderMax) {
							var template = taskContent.GetChild(taskContent.childCount - 1);
							template.gameObject.SetActive(true);
							waitingTimer = DateTime.Now.AddSeconds(timer);
							orderWaitingTimerText = template.GetChild(0).GetComponent<Text>();
						}
						else {
							taskContent.GetChild(taskContent.childCount - 1).gameObject.SetActive(false);
							orderWaitingTimerText = null;
						}
					}
				}
			)
			.AppendInterval(timer)
			.OnUpdate(
				() => {
					// On a switch from order view back to random view, the template is shown again
					// with the time left in this cycle. Example: 4 seconds into the cycle, the
					// countdown resumes at 10 - 4 = 6 seconds.
					if (prevViewOrder != ServiceCenter.Instance.playerData.isViewOrder) {
						if (prevViewOrder) {
							var template = taskContent.GetChild(taskContent.childCount - 1);
							template.gameObject.SetActive(true);
							waitingTimer = DateTime.Now.AddSeconds(timer - (Time.realtimeSinceStartup - cycleStartTime));
							orderWaitingTimerText = template.GetChild(0).GetComponent<Text>();
						}
						prevViewOrder = ServiceCenter.Instance.playerData.isViewOrder;
					}
					else if (!ServiceCenter.Instance.playerData.isViewOrder && orderWaitingTimerText == null) {
						var template = taskContent.GetChild(taskContent.childCount - 1);
						template.gameObject.SetActive(true);
						waitingTimer = DateTime.Now.AddSeconds(timer - (Time.realtimeSinceStartup - cycleStartTime));
						orderWaitingTimerText = template.GetChild(0).GetComponent<Text>();
					}

					if (orderWaitingTimerText != null) {
						TimeSpan ts = waitingTimer.Subtract(System.DateTime.Now);
						if (ts.TotalSeconds > 0) {
							// Seconds are shown plus one, so 9.4 seconds left reads "00:10" and
							// the display ends at "00:01" rather than "00:00".
							orderWaitingTimerText.text = string.Format("{0:D2}:{1:D2}", ts.Minutes, ts.Seconds + 1);
						}
					}
				}
			)
			.AppendCallback(
				() => {
					// In order view, the new order is added silently, without touching the slots,
					// as long as fewer than nOrderMax random orders exist.
					if (ServiceCenter.Instance.playerData.isViewOrder) {
						if (ServiceCenter.Instance.playerData.randOrderDatas.Count < nOrderMax) {
							ServiceCenter.Instance.playerData.prevRandOrderId++;
							CreateAllNewRandomOrder(ServiceCenter.Instance.playerData.prevRandOrderId, false);
						}
						orderWaitingTimerText = null;
					}
					else
					{
						int n = 0;
						for (int i=0; i<taskContent.childCount-1; ++i) {
							if (taskContent.GetChild(i).gameObject.activeSelf) {
								n++;
							}
							else {
								break;
							}
						}

						// In random view, the limit is checked on visible slots rather than on
						// randOrderDatas; a new order plays a sound and redraws the slots.
						if (n<nOrderMax) {
							SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.newRandOrderSound);
							ServiceCenter.Instance.playerData.prevRandOrderId++;
							CreateAllNewRandomOrder(ServiceCenter.Instance.playerData.prevRandOrderId, true);
						}
						else {
							taskContent.GetChild(taskContent.childCount - 1).gameObject.SetActive(false);
							orderWaitingTimerText = null;
						}
					}
				}
			)
			.SetLoops(-1);
		// Generation stays paused until playerData allows it. QuitCurrentOrder, the random-order
		// claim path and CanGenerateOrder restart the sequence later.
		if (!ServiceCenter.Instance.playerData.canGenerateOrder) {
			newRanOrderSequence.TogglePause();
		}

		// Clicking the random-view image swaps the images back and redraws the random orders.
		nonOrderImage.GetComponent<Button>().onClick.AddListener(
			() => {
				QuitCurrentOrderMove();
				QuitCurrentOrder(0);
				SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.switchOrderSound);
			}
		);

		// Any running swap-back tween is killed first so the two images do not fight over
		// position. The forward swap then runs unless one is already running, and the current map
		// order is copied in and shown.
		orderInfoAvatar.GetComponent<Button>().onClick.AddListener(
			() => {
				if (DOTween.IsTweening("NonOrderBack", false)) {
					DOTween.Kill("NonOrderBack", false);
				}
				if (DOTween.IsTweening("OrderAvatarBack", false)) {
					DOTween.Kill("OrderAvatarBack", false);
				}
				if (!DOTween.IsTweening("NonOrderMove", true)) {
					nonOrderImage.transform.DOMove(vAvatarOrg, 0.5f).SetId("NonOrderMove");
				}
				if (!DOTween.IsTweening("OrderAvatarMove", true)) {
					orderInfoAvatar.transform.DOMove(vNonOrderOrg, 0.5f).SetId("OrderAvatarMove");
				}
				Instance.CreateAllNewOrder(ServiceCenter.Instance.playerData.currentInListOrder);
				SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.switchOrderSound);
			}
		);

		// Runs for the lifetime of this object, updating the booster badges and IsBoostCraft once
		// a second.
		StartCoroutine(CheckBoosters());

		if (ServiceCenter.Instance.playerData.houseValue.level < openMapUnlock) {
			openMapButton.SetActive(false);
		}
		else {
			openMapButton.SetActive(true);
		}

		if (ServiceCenter.Instance.playerData.houseValue.level < upgradeGardenUnlock) {
			gardenUpgradeButton.SetActive(false);
		}
		else {
			gardenUpgradeButton.SetActive(true);
		}

		if (ServiceCenter.Instance.playerData.houseValue.level < boosterUnlock) {
			showBoosterButton.gameObject.SetActive(false);
		}
		else {
			showBoosterButton.gameObject.SetActive(true);
		}

		// The achievement button's visibility follows playerData.activeAchievement;
		// EnableAchievement can turn it on later.
		achievementButton.SetActive(ServiceCenter.Instance.playerData.activeAchievement);

		((RectTransform)upgradeMachinePopup.transform).anchoredPosition3D = Vector3.zero;
		upgradeMachinePopup.SetActive(false);

		// First run only: one achievement entry per definition, with its id set to the enum name,
		// so OnAchievementChanged and the claim path can match entries by that string.
		if (ServiceCenter.Instance.playerData.achievements.Count == 0) {
			for (int i=0; i<achievementScriptable.achievements.Length; ++i) {
				var achievement = achievementScriptable.achievements[i];

				var achievementData = new AchievementData();
				achievementData.id = achievement.achievementType.ToString();
				ServiceCenter.Instance.playerData.achievements.Add(achievementData);
			}
		}
		OnAchievementChanged();

		// The restore choice keeps local data through UpdateDataLocal; the other choice pushes
		// data with UpdateDataToServer(true). Both close the popup.
		restoreButton.onClick.AddListener(() => {
			PlayFabLogin.Instance.UpdateDataLocal();
			restorePopup.SetActive(false);
		});
		newButton.onClick.AddListener(() => {
			PlayFabLogin.Instance.UpdateDataToServer(true);
			restorePopup.SetActive(false);
		});
	}
	
	// Update is called once per frame
	void Update()
	{
		
	}

	void OnDestroy()
	{
		// Cleanup belongs to the live instance only; see bSkipDestroy.
		if (bSkipDestroy) {
			return;
		}

		// Killing the endless sequence stops its callbacks from reaching destroyed UI objects once
		// this object is gone.
		newRanOrderSequence.Kill();
		_instance = null;
		trackingService.RemoveTracking(ServiceCenter.Instance.playerData.material, OnMaterialChanged);
		trackingService.RemoveTracking(ServiceCenter.Instance.playerData.gold, OnGoldChanged);
		trackingService.RemoveTracking(ServiceCenter.Instance.playerData.houseValue, OnHouseValueChanged);
		trackingService.RemoveTracking(ServiceCenter.Instance.playerData.gem, OnGemChanged);
	}

	/// <summary>
	/// Material amounts decide which tasks can be finished. Each change redraws the active view
	/// without closing the popup and resets both notices. It then lights the notice of the hidden
	/// view when something there has become affordable.
	/// </summary>
	void OnMaterialChanged()
	{
		orderMaterialNotice.SetActive(false);
		nonOrderMaterialNotice.SetActive(false);

		if (ServiceCenter.Instance.playerData.isViewOrder) {
			ShowOrderInfo(currentOrderShow, false);

			if (IsAnyRandOrderHighlight()) {
				nonOrderMaterialNotice.SetActive(true);
			}
		}
		else {
			ShowRandOrderInfo(false);

			if (IsOrder1AnyTaskHighlightOrFinish()) {
				orderMaterialNotice.SetActive(true);
				// The analytics step fires only while the tutorial is loaded and not done, each
				// time a map-order task becomes ready.
				if (TutorialManager.Instance.IsLoaded && !TutorialManager.Instance.IsDone) {
					ServiceCenter.Instance.AnalyticTracking(Step.TUTORIALTRACKINGEVENTS.Tutorial3_7);
				}
			}
		}

		// An open popup's Need/Have numbers and buttons are redrawn with the new amounts, for the
		// same task and slot.
		if (materialPopup.activeInHierarchy && currentTaskShow != null) {
			RefreshPopup(currentTaskShow, prevTaskSelect);
		}
	}

	/// <summary>
	/// Starts a count-up of the displayed gold toward playerData.gold. Any count-up still running
	/// is killed first, so quick successive changes restart from the value already on screen, held
	/// in ServiceCenter.tempGold.
	/// </summary>
	void OnGoldChanged()
	{
		string id = "GoldCountUp";
		if (DOTween.IsTweening(id, true)) {
			DOTween.Kill(id);
		}
		float t = 0;
		float startTime = Time.realtimeSinceStartup;
		// After a one-second delay the sounds play and the text counts for three seconds. The
		// final callback then sets tempGold and the text to the exact value.
		DOTween.Sequence()
			.AppendCallback(
				() => {
					SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.getCoinSound);
					SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.textCountSound);
				}
			)
			.AppendInterval(3)
			.AppendCallback(() => {ServiceCenter.Instance.tempGold = ServiceCenter.Instance.playerData.gold.value; goldText.text = templateList.ParseToString(ServiceCenter.Instance.tempGold);})
			.OnUpdate(() => {
				// Skips the first second after the change, so counting starts together with the
				// delayed sequence.
				if (Time.realtimeSinceStartup - startTime < 1.0f) {
					return;
				}
				t += Time.deltaTime / 3.0f;
				// The start value is the already-moved tempGold, so each frame closes a growing
				// share of the remaining gap. t grows by about a third per second and nears 1 at
				// the end of the interval.
				ServiceCenter.Instance.tempGold = Lerp(ServiceCenter.Instance.tempGold, ServiceCenter.Instance.playerData.gold.value, t);
				goldText.text = templateList.ParseToString(ServiceCenter.Instance.tempGold);
			})
			.SetDelay(1.0f)
			.SetId(id);
			// The punch is keyed by the Text's instance id and is not restarted while running.
			// Both kill and complete reset the scale to one, so an interrupted punch cannot leave
			// the text enlarged.
			if (!DOTween.IsTweening(goldText.GetInstanceID() + "Punch", true))
			{
				goldText.transform.DOPunchScale(Vector3.one*0.5f, 1.5f, 4, 1.0f).SetRelative(true).OnKill(
					() => {
						if (goldText) {
							goldText.transform.localScale = Vector3.one;
						}
					}
				).OnComplete(
					() => {
						if (goldText) {
							goldText.transform.localScale = Vector3.one;
						}
					}
				).SetId(goldText.GetInstanceID() + "Punch").SetDelay(1.5f);
			}
	}

	/// <summary>
	/// Redraws the level and the bar, and shows or hides the three level-gated buttons with the
	/// same thresholds used in Start.
	/// </summary>
	void OnHouseValueChanged()
	{
		houseValueText.text = ServiceCenter.Instance.playerData.houseValue.level.ToString();
		// The bar is drawn between the current level's minimum and maximum house value from
		// ServiceCenter.
		housevalueBar.SetBarValue(
			ServiceCenter.Instance.playerData.houseValue.value,
			ServiceCenter.Instance.GetCurrentMinHouseValue(),
			ServiceCenter.Instance.GetCurrentMaxHouseValue()
		);

		if (ServiceCenter.Instance.playerData.houseValue.level < openMapUnlock) {
			openMapButton.SetActive(false);
		}
		else {
			openMapButton.SetActive(true);
		}

		if (ServiceCenter.Instance.playerData.houseValue.level < upgradeGardenUnlock) {
			gardenUpgradeButton.SetActive(false);
		}
		else {
			gardenUpgradeButton.SetActive(true);
		}

		if (ServiceCenter.Instance.playerData.houseValue.level < boosterUnlock) {
			showBoosterButton.gameObject.SetActive(false);
		}
		else {
			showBoosterButton.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Same count-up as OnGoldChanged, but a local float carries the fractional progress while
	/// tempGem and the text take its integer part, so small gem totals still count up step by step.
	/// </summary>
	void OnGemChanged()
	{
		string id = "GemCountUp";
		if (DOTween.IsTweening(id, true)) {
			DOTween.Kill(id);
		}
		float t = 0;
		float startTime = Time.realtimeSinceStartup;
		float currentGem = ServiceCenter.Instance.tempGem;
		DOTween.Sequence()
			.AppendCallback(
				() => {
					SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.getGemSound);
					SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.textCountSound);
				}
			)
			.AppendInterval(3)
			.AppendCallback(() => {ServiceCenter.Instance.tempGem = ServiceCenter.Instance.playerData.gem.value; gemText.text = templateList.ParseToString(ServiceCenter.Instance.tempGem);})
			.OnUpdate(() => {
				if (Time.realtimeSinceStartup - startTime < 1.0f) {
					return;
				}
				t += Time.deltaTime / 3.0f;
				currentGem = Mathf.Lerp(currentGem, ServiceCenter.Instance.playerData.gem.value, t);
				ServiceCenter.Instance.tempGem = (int)currentGem;
				gemText.text = ServiceCenter.Instance.tempGem.ToString();
			})
			.SetDelay(1.0f)
			.SetId(id);
			if (!DOTween.IsTweening(gemText.GetInstanceID() + "Punch", true))
			{
				gemText.transform.DOPunchScale(Vector3.one*0.4f, 1.5f, 4, 1.0f).SetRelative(true).OnKill(
					() => {
						if (gemText) {
							gemText.transform.localScale = Vector3.one;
						}
					}
				).OnComplete(
					() => {
						if (gemText) {
							gemText.transform.localScale = Vector3.one;
						}
					}
				).SetId(gemText.GetInstanceID() + "Punch");
			}
	}

	/// <summary>
	/// Lights the achievement notice if any achievement has an unclaimed reward whose target is
	/// met. For each definition, the matching entry is found by id and its next reward is
	/// achievementReward[rewarded]. Entries whose rewards are all claimed are skipped.
	/// </summary>
	public void OnAchievementChanged()
	{
		achievementNotice.SetActive(false);
		for (int i=0; i<achievementScriptable.achievements.Length; ++i) {
			var achievement = achievementScriptable.achievements[i];

			var id = achievement.achievementType.ToString();

			for (int k=0; k<ServiceCenter.Instance.playerData.achievements.Count; ++k) {
				var achievementData = ServiceCenter.Instance.playerData.achievements[k];

				if (id == achievementData.id) {
					AchievementReward reward = null;
					if (achievementData.rewarded < achievement.achievementReward.Length) {
						reward = achievement.achievementReward[achievementData.rewarded];
					}
					else {
						break;
					}
					// The first achievement that reaches its target is enough, so the method
					// returns; otherwise the inner loop stops at the first matching entry.
					if (achievementData.count >= reward.target) {
						achievementNotice.SetActive(true);
						return;
					}
					else {
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Builds one random order with a single task and appends it to playerData.randOrderDatas.
	/// Owned machines decide the tier, and the tier decides the item list and the materials.
	/// CalMaterialNumber decides amounts, and the coin reward follows from amounts,
	/// materialGoldFactors and prestigeX. orderID becomes the order's id and also selects the
	/// early-order tweaks.
	/// </summary>
	public bool CreateAllNewRandomOrder(int orderID, bool showUI = true) {
		// The item lists are rebuilt on every call, so items removed from them below do not carry
		// over to the next order.
		var list0 = new List<string>();
		list0.Add("Decor_1.7");
		list0.Add("Decor_1.3");
		list0.Add("Decor_1.4");
		list0.Add("Decor_1.2");
		list0.Add("Decor_1.10");
		list0.Add("Decor_1.11");
		list0.Add("Decor_1.1");

		var list1 = new List<string>();
		list1.Add("Decor_1.2(1)");
		list1.Add("Decor_1.4(1)");
		list1.Add("Decor_1.4(2)");
		list1.Add("Decor_1.5(2)");
		list1.Add("Decor_1.7(1)");
		list1.Add("Decor_1.11(1)");
		list1.Add("Decor_2.14(1)");
		list1.Add("Decor_3.1(1)");
		list1.Add("Decor_3.2(1)");
		list1.Add("Decor_3.3(1)");
		list1.Add("Decor_3.4(1)");
		list1.Add("Decor_3.7(2)");
		list1.Add("Decor_3.16(1)");
		list1.Add("Decor_3.6(1)");

		var list2 = new List<string>();
		list2.Add("Decor_2.1(1)");
		list2.Add("Decor_2.1(2)");
		list2.Add("Decor_2.3(1)");
		list2.Add("Decor_2.3(2)");
		list2.Add("Decor_3.16(3)");
		list2.Add("Decor_3.18(1)");
		list2.Add("Decor_3.8(3)");

		var list3 = new List<string>();
		list3.Add("Decor_1.2(1)");
		list3.Add("Decor_1.3(1)");
		list3.Add("Decor_1.3(2)");
		list3.Add("Decor_1.5(1)");
		list3.Add("Decor_1.7(2)");
		list3.Add("Decor_1.12");
		list3.Add("Decor_1.12(2)");

		var list4 = new List<string>();
		list4.Add("Decor_2.4(3)");
		list4.Add("Decor_2.5(1)");
		list4.Add("Decor_2.10(1)");
		list4.Add("Decor_2.14(1)");
		list4.Add("Decor_2.16(2)");
		list4.Add("Decor_3.2(3)");
		list4.Add("Decor_3.2(2)");
		list4.Add("Decor_3.3(1)");

		var list5 = new List<string>();
		list5.Add("Decor_3.8(2)");
		list5.Add("Decor_2.4(3)");
		list5.Add("Decor_2.5(1)");
		list5.Add("Decor_2.10(1)");
		list5.Add("Decor_2.14(1)");
		list5.Add("Decor_2.16(2)");
		list5.Add("Decor_3.2(3)");
		list5.Add("Decor_3.2(2)");
		list5.Add("Decor_3.3(1)");

		var list6 = new List<string>();
		list6.Add("Decor_2.4(3)");
		list6.Add("Decor_2.5(1)");
		list6.Add("Decor_2.10(1)");
		list6.Add("Decor_2.14(1)");
		list6.Add("Decor_2.16(2)");
		list6.Add("Decor_3.2(3)");
		list6.Add("Decor_3.2(2)");
		list6.Add("Decor_3.3(1)");

		var list7 = new List<string>();
		list7.Add("Decor_3.8(2)");
		list7.Add("Decor_2.4(3)");
		list7.Add("Decor_2.5(1)");
		list7.Add("Decor_2.10(1)");
		list7.Add("Decor_2.14(1)");
		list7.Add("Decor_2.16(2)");
		list7.Add("Decor_3.2(3)");
		list7.Add("Decor_3.2(2)");
		list7.Add("Decor_3.3(1)");

		var list8 = new List<string>();
		list8.Add("Decor_1.1(3)");
		list8.Add("Decor_1.2(3)");
		list8.Add("Decor_1.3(3)");
		list8.Add("Decor_1.5(3)");
		list8.Add("Decor_1.7(3)");
		list8.Add("Decor_1.10(3)");
		list8.Add("Decor_3.7(3)");
		list8.Add("Decor_3.8(3)");
		list8.Add("Decor_3.10(3)");
		list8.Add("Decor_3.11(3)");
		list8.Add("Decor_3.15(3)");
		list8.Add("Decor_3.18(3)");
		var list9 = new List<string>();
		list9.Add("Decor_2.1(3)");
		list9.Add("Decor_2.2(3)");
		list9.Add("Decor_2.3(3)");
		list9.Add("Decor_2.10(3)");
		list9.Add("Decor_2.13(3)");
		list9.Add("Decor_2.15(3)");
		list9.Add("Decor_2.16(3)");

		var list10 = new List<string>();
		list10.Add("Decor_3.7(1)");
		list10.Add("Decor_3.7(2)");
		list10.Add("Decor_3.18(2)");
		list10.Add("Decor_3.6(1)");
		list10.Add("Decor_3.16(1)");
		list10.Add("Decor_2.2(1)");
		list10.Add("Decor_2.2(2)");
		list10.Add("Decor_2.15(2)");

		var list11 = new List<string>();
		list11.Add("Decor_1.11(1)");
		list11.Add("Decor_1.3(2)");
		list11.Add("Decor_3.11(1)");
		list11.Add("Decor_3.16(1)");
		list11.Add("Decor_2.2(1)");
		list11.Add("Decor_2.2(2)");
		list11.Add("Decor_2.15(2)");

		// Position in this list is the tier index. tierMaterialCounts and tierFixedMaterials below
		// use the same index, so all three must keep the same length.
		var TemplateDecorList = new List<List<string>>();
		TemplateDecorList.Add(list0);
		TemplateDecorList.Add(list1);
		TemplateDecorList.Add(list2);
		TemplateDecorList.Add(list3);
		TemplateDecorList.Add(list4);
		TemplateDecorList.Add(list5);
		TemplateDecorList.Add(list6);
		TemplateDecorList.Add(list7);
		TemplateDecorList.Add(list8);

		TemplateDecorList.Add(list9);
		TemplateDecorList.Add(list10);
		TemplateDecorList.Add(list11);

		// Indexed by tier: tierMaterialCounts is how many materials the order asks for, and
		// tierFixedMaterials is the material slot that is always included.
		var tierMaterialCounts = new int[] { 1, 2, 2, 3, 2, 3, 2,3,2,3, 2, 3 };
		var tierFixedMaterials = new int[] { 0, 1, 0, 0, 2, 2, 3, 3, 4, 4, 5, 5 };

		int nCurrentMachines = 0;
		var total = 0d;
		var availableMaterials = new List<int>();
		// Machines are read in order, and the loop stops at the first one not yet bought.
		// nCurrentMachines ends as the index of the last owned machine, and availableMaterials as
		// the owned slots.
		for (int i=0; i<FactoryManager.Instance.factoryMachines.Length; ++i) {
			var currentMachine = FactoryManager.Instance.factoryMachines[i];
			if (currentMachine.currentLevel <= 0) {
				break;
			}
			nCurrentMachines = i;
			availableMaterials.Add(i);
			total += (currentMachine.GetCurrentRevenueNonBooster() / currentMachine.GetCurrentDuration()) * materialGoldFactors[i];
		}
		// total is the weighted gold per second of the owned machines, compared next with the
		// unlock cost of the following machine.
		total *= goldPerSecFactor;

		// openNextMachineMaterialIndex ==> index of next machine's material
		int openNextMachineMaterialIndex = -1;
		// Slot of the first machine not yet owned. When machine 0 is not owned, nCurrentMachines
		// stays 0 and this still points at slot 1.
		int openNextMachineMaterialIndexInList = nCurrentMachines+1;

		if (openNextMachineMaterialIndexInList < 8) {
			// Once production can pay for the next machine, orders may ask for its material, but
			// only while fewer than nOrderMax - 3 random orders already do (3 with the default 6).
			// The material then joins the pool, and openNextMachineMaterialIndex marks it for
			// CalMaterialNumber.
			if (total >= FactoryManager.Instance.factoryMachines[openNextMachineMaterialIndexInList].costUnlock) {
				var askingOrders = 0;
				for (int i=0; i<ServiceCenter.Instance.playerData.randOrderDatas.Count; ++i) {
					var factoryOrderTaskData = ServiceCenter.Instance.playerData.randOrderDatas[i];
					var materials = factoryOrderTaskData.factoryOrderTaskDatas[0].materials;
					if (materials[openNextMachineMaterialIndexInList] > 0) {
						askingOrders++;
					}
				}

				if (askingOrders < nOrderMax-3) {
					nCurrentMachines++;
					availableMaterials.Add(nCurrentMachines);
					openNextMachineMaterialIndex = nCurrentMachines;
				}
			}
		}

		// Maps the highest usable slot to the number of open tiers: 0 gives 1, 1 gives 2, 2 gives
		// 6, 3 gives 8, 4 gives 10, and 5 to 7 give all 12. Example: machines 0 to 2 owned and
		// nothing new unlocked gives tiers 0 to 5.
		if (nCurrentMachines == 0) {
			nCurrentMachines = 1;
		}
		else if (nCurrentMachines == 1)
		{
			nCurrentMachines = 2;
		}
		else if (nCurrentMachines == 2)
		{
			nCurrentMachines = 6;
		}
		else if (nCurrentMachines == 3)
		{
			nCurrentMachines = 8;
		}
		else if (nCurrentMachines == 4)
		{
			nCurrentMachines = 10;
		}
		else if (nCurrentMachines == 5)
		{
			nCurrentMachines = 12;
		}
		else if (nCurrentMachines == 6)
		{
			nCurrentMachines = 12;
		}
		else if (nCurrentMachines == 7)
		{
			nCurrentMachines = 12;
		}


		// Range(0,100) yields 0 to 99. Rolls 51 to 99 (49 in 100) pick any open tier uniformly;
		// all other rolls pick the highest open tier. Example with 6 tiers: roll 30 gives tier 5,
		// and roll 80 gives a random tier from 0 to 5.
		int roll = UnityEngine.Random.Range(0,100);
		var decorIndex = nCurrentMachines;
		if (roll > 50) {
			decorIndex = UnityEngine.Random.Range(0, nCurrentMachines);
		}
		else {
			decorIndex -= 1;
		}

		var decorList = TemplateDecorList[decorIndex];


		// Only one task is built per random order; the arrays and loops below are sized by this
		// count.
		var nResultDecors = 1;

		// rndFactor 1 to 3 multiplies material amounts. coinFactors is all ones, so the coin reward is
		// not scaled by it beyond the materials themselves.
		var amountFactors = new float[] { 1, 2, 3 };
		var coinFactors = new float[] { 1, 1, 1};
		int rndFactor = UnityEngine.Random.Range(1, 4);
		// The first three orders always use the smallest amount factor.
		if (orderID <= 3) {
			rndFactor = 1;
		}
		var amountFactor = amountFactors[rndFactor-1];
		var coinFactor = coinFactors[rndFactor-1];

		var decors = new string[nResultDecors];
		var materialAmounts = new double[nResultDecors][];
		for (int i=0; i<nResultDecors; ++i) {
			// decorPick chooses the item; its list entry is removed afterward, so a larger
			// nResultDecors would not repeat an item.
			int decorPick = UnityEngine.Random.Range(0, decorList.Count);
			decors[i] = decorList[decorPick];
			var availableMaterialsTemp = new List<int>();
			for (int m=0; m<availableMaterials.Count; ++m) {
				availableMaterialsTemp.Add(availableMaterials[m]);
			}
			// Each task gets an 8-slot amounts array, one entry per material slot; slots not
			// picked stay 0 and count as not required.
			if (materialAmounts[i] == null) {
				materialAmounts[i] = new double[8];
			}
			// The tier's fixed material is always required, even when it is not in
			// availableMaterials. Example: tier 5 fixes slot 2 and asks for 3 materials, so slot 2
			// plus two distinct slots drawn from the rest of the pool.
			var fixedMaterial = tierFixedMaterials[decorIndex];
			materialAmounts[i][fixedMaterial] = CalMaterialNumber(fixedMaterial, openNextMachineMaterialIndex == fixedMaterial) * amountFactor;
			availableMaterialsTemp.Remove(fixedMaterial);
			var extraMaterials = tierMaterialCounts[decorIndex];
			extraMaterials--;
			// Picks tierMaterialCounts-1 more distinct materials from the owned ones. The loop stops
			// early when there are not enough of them.
			for (int k=0; k<extraMaterials; ++k) {
				if (availableMaterialsTemp.Count == 0) {
					break;
				}
				var rnd = UnityEngine.Random.Range(0, availableMaterialsTemp.Count);
				materialAmounts[i][availableMaterialsTemp[rnd]] = CalMaterialNumber(availableMaterialsTemp[rnd], openNextMachineMaterialIndex == availableMaterialsTemp[rnd]) * amountFactor;
				availableMaterialsTemp.RemoveAt(rnd);
			}
			decorList.RemoveAt(decorPick);
		}

		// Orders 1 to 4 overwrite the amount of material 0 with 7, 7, 6 and 8, replacing the
		// computed value.
		if (orderID == 1) {
			materialAmounts[0][0] = 7;
		}
		else if (orderID == 2) {
			materialAmounts[0][0] = 7;
		}
		else if (orderID == 3) {
			materialAmounts[0][0] = 6;
		}
		else if (orderID == 4) {
			materialAmounts[0][0] = 8;
		}

		// Range(0,10) gives 0 to 9, so customer ids run 1 to 10, matching the 1-based lookup into
		// customerInfos.
		var customerId = UnityEngine.Random.Range(0, 10) + 1;

		var totalCoin = 0.0;
		// The house value reward is an integer from 10 to 49, since the integer Range excludes its
		// upper bound.
		var houseValue = UnityEngine.Random.Range(10, 50);

		var newOrderData = new FactoryOrderData();
		newOrderData.customerId = customerId;
		newOrderData.id = orderID;
		newOrderData.houseValue = houseValue;
		newOrderData.factoryOrderTaskDatas = new List<FactoryOrderTaskData>();
		for (int i=0; i<decors.Length; ++i) {
			var factoryOrderTaskData = new FactoryOrderTaskData();
			var itemId = factoryOrderTaskData.itemId = decors[i];

			// itemRealId drops a trailing "(n)" suffix, so "Decor_1.2(1)" gives "Decor_1.2"; ids
			// without a bracket pair are kept whole.
			int openBracket = itemId.IndexOf('(');
			int closeBracket = itemId.IndexOf(')');
			var itemRealId = itemId;
			if (openBracket > -1 && closeBracket > -1 && closeBracket > openBracket) {
				itemRealId = itemId.Substring(0, openBracket);
			}
			factoryOrderTaskData.itemRealId = itemRealId;
			factoryOrderTaskData.materials = materialAmounts[i];
			newOrderData.factoryOrderTaskDatas.Add(factoryOrderTaskData);

			// The coin reward is the weighted sum of the task's amounts. Example: 40 units in slot
			// 0 with factor 1 and 10 in slot 2 with factor 2 give 60, then multiplied by
			// coinFactor and prestigeX.
			var coin = 0.0;
			var m = factoryOrderTaskData.materials;
			for (int k=0; k<m.Length; ++k) {
				coin += m[k] * materialGoldFactors[k];
			}
			totalCoin += coin;
		}
		totalCoin *= coinFactor;
		totalCoin *= ServiceCenter.Instance.playerData.prestigeX;

		newOrderData.coin = totalCoin;

		// Appended at the end, so slot indexes in ShowRandOrderInfo follow creation order, and the
		// claim path removes by that index.
		ServiceCenter.Instance.playerData.randOrderDatas.Add(newOrderData);
		
		if (showUI) {
			ShowRandOrderInfo();
		}
		return true;
	}

	/// <summary>
	/// Copies map order 1, 2 or 3 from playerData.mapOrderData into factoryOrderDatas and shows it.
	/// If that order is already stored, it is only shown, so progress on its tasks is kept.
	/// Otherwise the stored list is cleared first, which keeps at most one map order at a time.
	/// </summary>
	public bool CreateAllNewOrder(int orderID)
	{
		FactoryOrderData orderData = null;
		if (orderID == 1) {
			orderData = ServiceCenter.Instance.playerData.mapOrderData.order1Data;
		}
		else if (orderID == 2) {
			orderData = ServiceCenter.Instance.playerData.mapOrderData.order2Data;
		}
		else if (orderID == 3) {
			orderData = ServiceCenter.Instance.playerData.mapOrderData.order3Data;
		}

		if (ServiceCenter.Instance.playerData.factoryOrderDatas.Count > 0) {
			for (int i=0; i<ServiceCenter.Instance.playerData.factoryOrderDatas.Count; ++i) {
				var factoryOrderData = ServiceCenter.Instance.playerData.factoryOrderDatas[i];
				if (factoryOrderData.id == orderData.id) {
					ShowOrderInfo(factoryOrderData.id);
					return true;
				}
			}
		}

		// Replacing another stored map order discards that order's task progress.
		ServiceCenter.Instance.playerData.factoryOrderDatas.Clear();

		var newOrderData = new FactoryOrderData();
		newOrderData.customerId = orderData.customerId;
		newOrderData.id = orderData.id;
		newOrderData.houseValue = orderData.houseValue;
		newOrderData.roomName = orderData.roomName;
		newOrderData.theme = orderData.theme;
		newOrderData.map = orderData.map;
		newOrderData.factoryOrderTaskDatas = new List<FactoryOrderTaskData>();
		for (int i=0; i<orderData.factoryOrderTaskDatas.Count; ++i) {
			var factoryOrderTaskData = new FactoryOrderTaskData();
			factoryOrderTaskData.itemId = orderData.factoryOrderTaskDatas[i].itemId;
			factoryOrderTaskData.itemRealId = orderData.factoryOrderTaskDatas[i].itemRealId;
			// Amounts are copied into new 8-slot arrays, so spending materials and finishing tasks
			// never change the template in mapOrderData.
			factoryOrderTaskData.materials = new double[8];
			for (int k=0; k<orderData.factoryOrderTaskDatas[i].materials.Length; ++k) {
				factoryOrderTaskData.materials[k] = orderData.factoryOrderTaskDatas[i].materials[k];
			}
			newOrderData.factoryOrderTaskDatas.Add(factoryOrderTaskData);
		}
		newOrderData.coin = orderData.coin;
		newOrderData.gem = orderData.gem;
		newOrderData.booster = orderData.booster;
		newOrderData.description = orderData.description;
		// Copied map orders always ship, so ClaimOrder sends them through the shipping popup and
		// scene change instead of paying out on the spot.
		newOrderData.shipping = true;

		ServiceCenter.Instance.playerData.factoryOrderDatas.Add(newOrderData);
		ShowOrderInfo(orderData.id);

		return true;
	}

	/// <summary>
	/// Returns how much of one material an order should ask for: 25 seconds of that machine's
	/// output plus a quarter of the stock not promised to other random orders, jittered by up to 20
	/// percent either way. openNext switches to the Clamp1 rate getters for a machine not yet
	/// bought.
	/// </summary>
	private double CalMaterialNumber(int index, bool openNext)
	{
		var val = 0.0;

		var factoryMachine = FactoryManager.Instance.factoryMachines[index];
		var goldPerSec = 0.0;
		if (openNext) {
			goldPerSec = factoryMachine.GetCurrentRevenueNonBoosterClamp1() / factoryMachine.GetCurrentDurationClamp1();
		}
		else {
			goldPerSec = factoryMachine.GetCurrentRevenueNonBooster() / factoryMachine.GetCurrentDuration();
		}
		var remainMat = ServiceCenter.Instance.playerData.material.materials[index];
		var claimedMaterial = 0.0;
		// Every random order's requirement for this slot counts as promised, so stock reserved for
		// pending orders does not inflate the next one.
		for (int i=0; i<ServiceCenter.Instance.playerData.randOrderDatas.Count; ++i) {
			var randOrder = ServiceCenter.Instance.playerData.randOrderDatas[i];
			for (int k=0; k<randOrder.factoryOrderTaskDatas.Count; ++k) {
				var task = randOrder.factoryOrderTaskDatas[k];
				claimedMaterial += task.materials[index];
			}
		}
		var spareMaterial = remainMat - claimedMaterial;
		if (spareMaterial < 0) {
			spareMaterial = 0;
		}
		// Example: 2 gold per second, 100 in stock and 60 promised leave 40 spare, so 2 * 25 + 40
		// / 4 = 60; a jitter roll of 10 makes it 66. The value is not rounded.
		val = (goldPerSec * 25 ) + (spareMaterial / 4);
		// Range(-20,21) yields integers from -20 to 20, so the result stays within 20 percent of
		// the base.
		val += (UnityEngine.Random.Range(-20, 21) * 0.01 * val);

		return val;
	}

	public int GetNextOrderID(int currentID) {
		return currentID + 1;
	}

	/// <summary>
	/// Draws the random orders into the task slots and marks the random view active. Each order
	/// shows its first task's item and material icons, highlighted when affordable. Finished tasks
	/// with a pending build time show a countdown instead. effect false keeps an open popup, for
	/// redraws driven by data changes.
	/// </summary>
	public void ShowRandOrderInfo(bool effect = true)
	{
		if (effect) {
			HideMaterialPopup();
		}
		orderInfoShippingButton.gameObject.SetActive(false);
		ServiceCenter.Instance.playerData.isViewOrder = false;

		orderInfoAvatar.gameObject.SetActive(ServiceCenter.Instance.playerData.currentInListOrder>0);
		getNewOrder.gameObject.SetActive(ServiceCenter.Instance.playerData.currentInListOrder<=0);
		nonOrderImage.gameObject.SetActive(true);

		for (int i=0; i<ServiceCenter.Instance.playerData.randOrderDatas.Count; ++i)
		{
			var factoryOrderData = ServiceCenter.Instance.playerData.randOrderDatas[i];
			// Only childCount - 1 slots exist for orders; any further orders stay in data but are
			// not drawn.
			if (i >= taskContent.childCount - 1)
			{
				break;
			}

			var task = taskContent.GetChild(i);
			// Toggling off and on forces the slot through Unity's disable and enable, even when it
			// was already active.
			task.gameObject.SetActive(false);
			task.gameObject.SetActive(true);

			task.Find("FX_Claim").gameObject.SetActive(false);
			task.Find("WaitingTimer").gameObject.SetActive(false);

			Image image = task.Find("Image").GetComponent<Image>();
			image.sprite = GetDecorSprite(factoryOrderData.factoryOrderTaskDatas[0].itemId);
			image.GetComponent<NativeSizeScale>().SetNativeSize();

			int index = i;
			// Listeners are replaced, not added, so each redraw leaves one handler bound to this
			// order and slot index.
			task.GetComponent<Button>().onClick.RemoveAllListeners();
			task.GetComponent<Button>().onClick.AddListener(
				() => {
					// Opens the material popup for this order's single task. During the tutorial,
					// the click also checks or advances the tutorial step on this slot.
					currentTaskShow = factoryOrderData.factoryOrderTaskDatas[0];
					prevTaskSelect = index;
					ShowMaterialPopup(currentTaskShow, index);
					if (!TutorialManager.Instance.IsDone)
					{
						if (TutorialManager.Instance.IsCheckpoint)
						{
							TutorialManager.Instance.CheckPoint(task);
						}
						else
						{
							StartCoroutine(TutorialManager.Instance.NextStep(task,false,false,0));

						}
					}
				}
			);

			var grid = task.Find("Materials").Find("Grid");
			var materials = factoryOrderData.factoryOrderTaskDatas[0].materials;
			bool bFinish = factoryOrderData.factoryOrderTaskDatas[0].finished;
			// Grid children are named Material1, Material2 and so on. Required materials fill them
			// in slot order, and the loop after them hides each further numbered child until Find
			// returns null.
			var gridIndex = 1;
			bool bFinishMaterials = true;
			for (int k=0; k<materials.Length; ++k) {
				if (materials[k] > 0) {
					var gridItem = grid.Find("Material" + gridIndex);
					gridItem.gameObject.SetActive(true);

					var image0 = gridItem.GetChild(0).GetComponent<Image>();

					image0.sprite = materialSprites[k];

					// One material short is enough to keep the slot from being highlighted.
					if (materials[k] > ServiceCenter.Instance.playerData.material.materials[k]) {
						bFinishMaterials = false;
					}
					gridIndex++;
				}
			}
			var restItem = grid.Find("Material" + gridIndex);
			while (restItem != null) {
				restItem.gameObject.SetActive(false);
				gridIndex++;
				restItem = grid.Find("Material" + gridIndex);
			}

			// A finished task with a non-empty timeDate is still building. It is drawn as
			// unfinished, with its grid replaced by a countdown, until BuildTimer clears timeDate.
			if (bFinish) {
				if (factoryOrderData.factoryOrderTaskDatas[0].timeDate.Length > 0) {
					bFinish = false;
					bFinishMaterials = false;
					grid.gameObject.SetActive(false);

					var timer = task.Find("Materials").Find("Timer");
					timer.gameObject.SetActive(true);

					var key = "Order_" + factoryOrderData.id + "_Task_"+index;
					// An existing key holding a live coroutine is left alone, so that timer keeps
					// writing to the Text it was given; only a key holding null starts a new one.
					if (buildTimeCors.ContainsKey(key)) {
						Coroutine cor = null;
						if (buildTimeCors.TryGetValue(key, out cor)) {
							if (cor == null) {
								cor = StartCoroutine(BuildTimer(timer.GetComponent<Text>(), factoryOrderData.factoryOrderTaskDatas[0], ()=>{
									buildTimeCors.Remove(key);
									ShowRandOrderInfo(false);
								}));

								buildTimeCors[key] = cor;
							}
						}
					}
					else {
						// When the countdown ends, the key is removed and the random view redrawn,
						// now showing the task as finished.
						var c = StartCoroutine(BuildTimer(timer.GetComponent<Text>(), factoryOrderData.factoryOrderTaskDatas[0], ()=>{
							buildTimeCors.Remove(key);
							ShowRandOrderInfo(false);
						}));
						buildTimeCors.Add(key, c);
					}
				}
				else {
					grid.gameObject.SetActive(true);
					task.Find("Materials").Find("Timer").gameObject.SetActive(false);
				}
			}
			else {
				grid.gameObject.SetActive(true);
				task.Find("Materials").Find("Timer").gameObject.SetActive(false);
			}

			// Finish checks appear only for finished tasks without a pending timer. The highlight
			// and claim effect appear only for unfinished tasks whose materials are all in stock.
			task.Find("FinishCheck1").gameObject.SetActive(bFinish);
			task.Find("FinishCheck2").gameObject.SetActive(bFinish);
			task.Find("Materials").gameObject.SetActive(!bFinish);
			task.Find("Materials").Find("Highlight").gameObject.SetActive(bFinishMaterials);
			task.Find("Highlight").gameObject.SetActive(bFinishMaterials);

			task.Find("FX_Claim").gameObject.SetActive(bFinishMaterials);
		}

		// Slots past the last order are hidden, but the loop stops before the template, which the
		// sequences manage.
		for (int i=ServiceCenter.Instance.playerData.randOrderDatas.Count; i<taskContent.childCount-1; ++i) {
			taskContent.GetChild(i).gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Draws the stored map order with this id into the task slots and marks the order view active.
	/// Besides each task's item, materials and timers, it decides whether the whole order is done.
	/// If so, it enables the shipping button and the list entry's claim button: a direct claim for
	/// fewer than 3 tasks, a delivery claim otherwise.
	/// </summary>
	public void ShowOrderInfo(int orderID, bool effect = true)
	{
		if (effect) {
			HideMaterialPopup();
		}
		currentOrderShow = orderID;
		// Both buttons start disabled and are enabled only once every task is found finished.
		orderInfoClaimButton.interactable = false;
		orderInfoShippingButton.interactable = false;
		orderInfoShippingButton.gameObject.SetActive(true);
		ServiceCenter.Instance.playerData.isViewOrder = true;

		orderInfoAvatar.gameObject.SetActive(true);
		getNewOrder.gameObject.SetActive(false);
		nonOrderImage.gameObject.SetActive(ServiceCenter.Instance.playerData.currentInListOrder>0);
		orderMaterialNotice.SetActive(false);
		// While in order view, the other view's notice is lit if a random order has become
		// affordable.
		if (IsAnyRandOrderHighlight()) {
			nonOrderMaterialNotice.SetActive(true);
		}

		// The order view has no countdown, so the template is hidden while generation runs.
		if (newRanOrderSequence != null && newRanOrderSequence.IsPlaying()) {
			taskContent.GetChild(taskContent.childCount - 1).gameObject.SetActive(false);
		}

		// Stays true unless a task with required materials is unfinished or still has a build
		// timer pending; an order with no required materials counts as done.
		bool bFinish = true;
		for (int i = 0; i < ServiceCenter.Instance.playerData.factoryOrderDatas.Count; ++i)
		{
			var factoryOrderData = ServiceCenter.Instance.playerData.factoryOrderDatas[i];
			if (orderID == factoryOrderData.id) {
				orderInfoShippingButton.gameObject.SetActive(true);

				orderInfoAvatar.sprite = customerDataScriptable.customerInfos[factoryOrderData.customerId - 1].avatar;
				orderInfoCoinText.text = templateList.ParseToString(factoryOrderData.coin);
				orderInfoHouseValueText.text = factoryOrderData.houseValue.ToString();
				taskNumberText.text = factoryOrderData.factoryOrderTaskDatas.Count.ToString();

				// Slots beyond the order's task count are hidden; the template is left to the
				// sequences.
				for (int k=0; k<taskContent.childCount-1; ++k) {
					if (k < factoryOrderData.factoryOrderTaskDatas.Count) {
						Transform task = taskContent.GetChild(k);
						task.gameObject.SetActive(false);
						task.gameObject.SetActive(true);

						task.Find("FX_Claim").gameObject.SetActive(false);
						task.Find("WaitingTimer").gameObject.SetActive(false);

						Image image = task.Find("Image").GetComponent<Image>();
						image.sprite = GetDecorSprite(factoryOrderData.factoryOrderTaskDatas[k].itemId);
						image.GetComponent<NativeSizeScale>().SetNativeSize();

						int index = k;
						task.GetComponent<Button>().onClick.RemoveAllListeners();
						task.GetComponent<Button>().onClick.AddListener(
							() => {
								// index is a per-iteration copy of k, so each slot's handler opens
								// its own task.
								currentTaskShow = factoryOrderData.factoryOrderTaskDatas[index];
								prevTaskSelect = index;
								ShowMaterialPopup(currentTaskShow, index);
							}
						);

						var grid = task.Find("Materials").Find("Grid");
						var materials = factoryOrderData.factoryOrderTaskDatas[k].materials;
						bool bTaskFinish = factoryOrderData.factoryOrderTaskDatas[k].finished;
						var gridIndex = 1;
						bool bFinishMaterials = true;
						for (int j=0; j<materials.Length; ++j) {
							if (materials[j] > 0) {
								var gridItem = grid.Find("Material" + gridIndex);
								gridItem.gameObject.SetActive(true);

								var image0 = gridItem.GetChild(0).GetComponent<Image>();

								image0.sprite = materialSprites[j];

								if (!bTaskFinish) {
									bFinish = false;
								}
								if (materials[j] > ServiceCenter.Instance.playerData.material.materials[j]) {
									bFinishMaterials = false;
								}

								gridIndex++;
							}
						}
						var restItem = grid.Find("Material" + gridIndex);
						while (restItem != null) {
							restItem.gameObject.SetActive(false);
							gridIndex++;
							restItem = grid.Find("Material" + gridIndex);
						}
						if (bTaskFinish) {

							// Same build-timer handling as the random view, but with keys built
							// from the map order's id and task index.
							if (factoryOrderData.factoryOrderTaskDatas[k].timeDate.Length > 0) {
								bTaskFinish = false;
								bFinishMaterials = false;
								bFinish = false;
								grid.gameObject.SetActive(false);

								var timer = task.Find("Materials").Find("Timer");
								timer.gameObject.SetActive(true);

								var key = "Order_" + orderID + "_Task_"+k;
								if (buildTimeCors.ContainsKey(key)) {
									Coroutine cor = null;
									if (buildTimeCors.TryGetValue(key, out cor)) {
										if (cor == null) {
											cor = StartCoroutine(BuildTimer(timer.GetComponent<Text>(), factoryOrderData.factoryOrderTaskDatas[k], ()=>{
												buildTimeCors.Remove(key);

												// When the timer ends, the order is redrawn if it is
												// still on screen. Otherwise only its list entry's
												// finish check is turned on, and only once all its
												// tasks are finished.
												if (orderID == currentOrderShow) {
													ShowOrderInfo(orderID, false);
												}
												else {
													for (int n = 0; n < factoryOrderData.factoryOrderTaskDatas.Count; ++n)
													{
														var factoryOrderTaskData = factoryOrderData.factoryOrderTaskDatas[n];
														if (!factoryOrderTaskData.finished) {
															return;
														}
													}
													var name = "Order_" + orderID;
													for (int n=0; n<orderContent.childCount; ++n) {
														Transform order = orderContent.GetChild(n);
														if (order.name == name) {
															order.Find("FinishCheck").gameObject.SetActive(true);
															break;
														}
													}
												}
											}));

											buildTimeCors[key] = cor;
										}
									}
								}
								else {
									var c = StartCoroutine(BuildTimer(timer.GetComponent<Text>(), factoryOrderData.factoryOrderTaskDatas[k], ()=>{
										buildTimeCors.Remove(key);
										if (orderID == currentOrderShow) {
											ShowOrderInfo(orderID, false);
										}
										else {
											for (int n = 0; n < factoryOrderData.factoryOrderTaskDatas.Count; ++n)
											{
												var factoryOrderTaskData = factoryOrderData.factoryOrderTaskDatas[n];
												if (!factoryOrderTaskData.finished) {
													return;
												}
											}
											var name = "Order_" + orderID;
											for (int n=0; n<orderContent.childCount; ++n) {
												Transform order = orderContent.GetChild(n);
												if (order.name == name) {
													order.Find("FinishCheck").gameObject.SetActive(true);
													break;
												}
											}
										}
									}));
									buildTimeCors.Add(key, c);
								}
							}
							else {
								grid.gameObject.SetActive(true);
								task.Find("Materials").Find("Timer").gameObject.SetActive(false);
							}
						}
						else {
							grid.gameObject.SetActive(true);
							task.Find("Materials").Find("Timer").gameObject.SetActive(false);
						}
						task.Find("FinishCheck1").gameObject.SetActive(bTaskFinish);
						task.Find("FinishCheck2").gameObject.SetActive(bTaskFinish);
						task.Find("Materials").gameObject.SetActive(!bTaskFinish);
						task.Find("Materials").Find("Highlight").gameObject.SetActive(bFinishMaterials);
						task.Find("Highlight").gameObject.SetActive(bFinishMaterials);
					}
					else {
						taskContent.GetChild(k).gameObject.SetActive(false);
					}
				}

				// Every task is done: shipping is enabled, the list entry gets its check and one
				// claim button, and every task slot plays the claim effect.
				if (bFinish) {
					orderInfoShippingButton.interactable = true;
					var name = "Order_" + orderID;
					for (int i2=0; i2<orderContent.childCount; ++i2) {
						Transform order = orderContent.GetChild(i2);
						if (order.name == name) {
							order.Find("FinishCheck").gameObject.SetActive(true);

							// Both buttons claim currentOrderShow at click time, not the id
							// captured here.
							if (factoryOrderData.factoryOrderTaskDatas.Count < 3) {
								var btn = order.Find("Selected/DirectClaimButton").gameObject;
								btn.SetActive(true);
								var btnClaim = btn.GetComponent<Button>();
								btnClaim.onClick.RemoveAllListeners();
								btnClaim.onClick.AddListener(
									() => {
										ClaimOrder(currentOrderShow);
									}
								);
							}
							else {
								var btn = order.Find("Selected/DeliveryClaimButton").gameObject;
								btn.SetActive(true);
								var btnClaim = btn.GetComponent<Button>();
								btnClaim.onClick.RemoveAllListeners();
								btnClaim.onClick.AddListener(
									() => {
										ClaimOrder(currentOrderShow);
									}
								);
							}
							break;
						}
					}

					for (int k=0; k<taskContent.childCount-1; ++k) {
						if (k < factoryOrderData.factoryOrderTaskDatas.Count) {
							taskContent.GetChild(k).Find("FX_Claim").gameObject.SetActive(true);
						}
					}
				}
				else {
					// Not done: the list entry's check and both claim buttons are turned off,
					// undoing an earlier done state.
					orderInfoShippingButton.interactable = false;
					var name = "Order_" + orderID;
					for (int i2=0; i2<orderContent.childCount; ++i2) {
						Transform order = orderContent.GetChild(i2);
						if (order.name == name) {
							order.Find("FinishCheck").gameObject.SetActive(false);
							order.Find("Selected/DirectClaimButton").gameObject.SetActive(false);
							order.Find("Selected/DeliveryClaimButton").gameObject.SetActive(false);
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Cancels the forward swap tweens if they are running and moves both images back to their
	/// start points; back tweens already running are left to finish.
	/// </summary>
	public void QuitCurrentOrderMove() {
		if (DOTween.IsTweening("NonOrderMove", false)) {
			DOTween.Kill("NonOrderMove", false);
		}
		if (DOTween.IsTweening("OrderAvatarMove", false)) {
			DOTween.Kill("OrderAvatarMove", false);
		}
		if (!DOTween.IsTweening("NonOrderBack", true)) {
			nonOrderImage.transform.DOMove(vNonOrderOrg, 0.5f).SetId("NonOrderBack");
		}
		if (!DOTween.IsTweening("OrderAvatarBack", true)) {
			orderInfoAvatar.transform.DOMove(vAvatarOrg, 0.5f).SetId("OrderAvatarBack");
		}
	}

	/// <summary>
	/// Switches to the random view. The slots are cleared and redrawn from randOrderDatas, and the
	/// order notice is relit if the map order is ready. Generation restarts if it is allowed and
	/// not already running. The orderID argument is not read.
	/// </summary>
	public void QuitCurrentOrder(int orderID)
	{
		orderInfoAvatar.gameObject.SetActive(ServiceCenter.Instance.playerData.currentInListOrder>0);
		getNewOrder.gameObject.SetActive(ServiceCenter.Instance.playerData.currentInListOrder<=0);
		nonOrderImage.gameObject.SetActive(true);

		ServiceCenter.Instance.playerData.isViewOrder = false;

        for (int i=0; i<taskContent.childCount-1; ++i) {
			taskContent.GetChild(i).gameObject.SetActive(false);
		}

		ShowRandOrderInfo(true);

		nonOrderMaterialNotice.SetActive(false);
		if (IsOrder1AnyTaskHighlightOrFinish()) {
			orderMaterialNotice.SetActive(true);
			if (!TutorialManager.Instance.IsDone) {
				ServiceCenter.Instance.AnalyticTracking(Step.TUTORIALTRACKINGEVENTS.Tutorial3_7);
			}
		}

		if (ServiceCenter.Instance.playerData.canGenerateOrder && !newRanOrderSequence.IsPlaying()) {
			// When prevRandOrderId is exactly 4, the one-second variant runs first, and the
			// ten-second loop restarts 4.1 seconds later, after its four one-second loops.
			if (ServiceCenter.Instance.playerData.prevRandOrderId == 4) {
				Generate5678RandOrder1Second();
				DOTween.Sequence().AppendInterval(4.1f).AppendCallback(
					() => {
						newRanOrderSequence.Restart(true);
					}
				);
			}
			else {
				newRanOrderSequence.Restart(true);
			}
		}
	}

	/// <summary>
	/// Claims the stored map order with this id. A shipping order only records the selection, opens
	/// the shipping popup with the task sprites and moves on to RoomScene. Other orders spend the
	/// materials of their unfinished tasks, pay coin and house value, play effects and are removed.
	/// </summary>
	public void ClaimOrder(int orderID)
	{
		if (orderID == 0) {
			return;
		}

		SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
		for (int i = 0; i < ServiceCenter.Instance.playerData.factoryOrderDatas.Count; ++i)
		{
			var factoryOrderData = ServiceCenter.Instance.playerData.factoryOrderDatas[i];
			if (orderID == factoryOrderData.id)
			{
				if (factoryOrderData.shipping) {
					ServiceCenter.Instance.playerData.currentSelectOrder = orderID;

					// Sprites are read from the first task slots, so this expects the order to be
					// the one drawn in the order view.
					var sprites = new Sprite[factoryOrderData.factoryOrderTaskDatas.Count];
					var taskTransforms = new Transform[factoryOrderData.factoryOrderTaskDatas.Count];
					for (int k=0; k<sprites.Length; ++k) {
						var task = taskContent.GetChild(k);
						var image = task.Find("Image").GetComponent<Image>();
						sprites[k] = image.sprite;
						taskTransforms[k] = task;
					}
					shippingPopup.ShowShipping(factoryOrderData.factoryOrderTaskDatas.Count, sprites, taskTransforms);
					// The break below leaves the order in factoryOrderDatas; the scene change
					// follows three seconds later.
					StartCoroutine(UIBeforeLoadScene());
					break;
				}

				// Only unfinished tasks are charged here, since finishing a task in the craft
				// popup has already spent its materials.
				for (int k=0; k<factoryOrderData.factoryOrderTaskDatas.Count; ++k) {
					if (!factoryOrderData.factoryOrderTaskDatas[k].finished) {
						var materials = factoryOrderData.factoryOrderTaskDatas[k].materials;
						for (int j=0; j<materials.Length; ++j) {
							if (materials[j] > 0) {
								ServiceCenter.Instance.playerData.material.materials[j] -= materials[j];
							}
						}
					}
				}

				// Totals change in playerData first; the tracking updates below then announce
				// them.
				ServiceCenter.Instance.playerData.gold.value += factoryOrderData.coin;
				ServiceCenter.Instance.playerData.houseValue.value += factoryOrderData.houseValue;

				// Effects start from the list entry named "Order_" plus the id. Coins fly to the
				// gold text and house value icons to the house value text.
				var orderTranform = orderContent.Find("Order_" + orderID);

				var goldTransform = orderTranform.Find("Selected/Info/CoinInfo/Number");
				var expTransform = orderTranform.Find("Selected/Info/ExpInfo/Number");
				{
					// Three to six pairs, since Range(3,7) excludes 7. Each copy jumps on a
					// downward arc with a random delay of up to 0.6 seconds and is destroyed just
					// after its one-second jump.
					int count = UnityEngine.Random.Range(3, 7);
					for (int k = 0; k < count; k++)
					{
						// fly to text
						GameObject prefab = Instantiate(fxclaimcoin);
						prefab.SetActive(true);
						prefab.gameObject.transform.SetParent(transform);
						prefab.transform.position = goldTransform.position;
						prefab.transform.localScale = Vector3.one;
						float offset = UnityEngine.Random.Range(0.75f, 2);
						offset *= -1.0f;
						float delay = UnityEngine.Random.Range(0.0f, 0.6f);
						prefab.gameObject.transform.DOJump(goldText.transform.position, offset, 1, 1.0f).SetDelay(delay);
						UnityEngine.Object.Destroy(prefab, 1.05f + delay);

						// fly to text
						GameObject prefab1 = Instantiate(fxclaimhousevalue);
						prefab1.SetActive(true);
						prefab1.gameObject.transform.SetParent(transform);
						prefab1.transform.position = expTransform.position;
						prefab1.transform.localScale = Vector3.one;
						offset = UnityEngine.Random.Range(0.75f, 2);
						offset *= -1.0f;
						delay = UnityEngine.Random.Range(0.0f, 0.6f);
						prefab1.gameObject.transform.DOJump(houseValueText.transform.position, offset, 1, 1.0f).SetDelay(delay);
						UnityEngine.Object.Destroy(prefab1, 1.05f + delay);
					}
				}

				// Every visible task slot gets a short punch; kill and complete both reset its
				// scale.
				for (int k=0; k<taskContent.childCount-1; ++k) {
					Transform task = taskContent.GetChild(k);
					if (task.gameObject.activeInHierarchy) {
						task.DOPunchScale(new Vector3(0.1f, 0.1f), 0.4f, 2).OnKill(
							() => {
								task.localScale = Vector3.one;
							}
						).OnComplete(
							() => {
								task.localScale = Vector3.one;
							}
						);
					}
				}

				trackingService.UpdateObject(ServiceCenter.Instance.playerData.material);
				trackingService.UpdateObject(ServiceCenter.Instance.playerData.gold);
				trackingService.UpdateObject(ServiceCenter.Instance.playerData.houseValue);

				// Removing by index i is valid because the loop breaks right after, so i still
				// points at this order.
				ServiceCenter.Instance.playerData.factoryOrderDatas.RemoveAt(i);
				// Returns to the random view, which also restarts generation if needed.
				QuitCurrentOrder(0);

				OrderClaimed();
				break;
			}
		}
		HideMaterialPopup();
	}

	/// <summary>
	/// Counts each claimed map order in playerData.totalOrderFinish; ClaimOrder calls it on the
	/// pay-out path.
	/// </summary>
	public void OrderClaimed()
	{
		ServiceCenter.Instance.playerData.totalOrderFinish++;
	}

	/// <summary>
	/// Opens the popup over the chosen slot: its x follows the slot, its y stays fixed, and it
	/// scales up from zero with an overshoot ease. Any running popup tween is killed first so a
	/// quick reopen does not mix show and hide.
	/// </summary>
	public void ShowMaterialPopup(FactoryOrderTaskData factoryOrderTaskData, int index)
	{
		SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
		prevTaskSelect = index;
		materialPopup.transform.DOKill();
		var p = materialPopup.transform.position;
		p.x = taskContent.GetChild(prevTaskSelect).position.x;
		materialPopup.transform.position = p;
		materialPopup.transform.localScale = Vector3.zero;
		materialPopup.transform.DOScale(1, 0.3f).SetEase(Ease.OutBack).SetId("materialPopupShow");

		RefreshPopup(factoryOrderTaskData, prevTaskSelect);
	}

	/// <summary>
	/// Scales the popup to zero only if a slot was selected, then clears the selection, so calls
	/// with nothing open are silent.
	/// </summary>
	public void HideMaterialPopup()
	{
		if (prevTaskSelect > -1) {
			materialPopup.transform.DOKill();
			materialPopup.transform.DOScale(0, 0.2f).SetEase(Ease.InBack).SetId("materialPopupHide");
			SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
		}
		prevTaskSelect = -1;
		currentTaskShow = null;
	}

	/// <summary>
	/// Fills the popup for one task: which button shows, what it does, and one Need/Have row per
	/// required material. Buttons show only for an unfinished task whose materials are all in
	/// stock, Finish in order view and Claim in random view. Handlers are replaced on every call
	/// and capture this task, its materials and the slot index.
	/// </summary>
	private void RefreshPopup(FactoryOrderTaskData factoryOrderTaskData, int index)
	{
		var materials = factoryOrderTaskData.materials;

		Button finishButton = materialPopup.transform.Find("FinishButton").GetComponent<Button>();
		Button claimButton = materialPopup.transform.Find("ClaimButton").GetComponent<Button>();

		if (factoryOrderTaskData.finished) {
			finishButton.gameObject.SetActive(false);
			claimButton.gameObject.SetActive(false);
		}
		else {
			finishButton.gameObject.SetActive(ServiceCenter.Instance.playerData.isViewOrder);
			claimButton.gameObject.SetActive(!ServiceCenter.Instance.playerData.isViewOrder);
			for (int k=0; k<materials.Length; ++k) {
				if (materials[k] > ServiceCenter.Instance.playerData.material.materials[k]) {
					finishButton.gameObject.SetActive(false);
					claimButton.gameObject.SetActive(false);
					break;
				}
			}
		}

		if (ServiceCenter.Instance.playerData.isViewOrder) {
			finishButton.onClick.RemoveAllListeners();
			finishButton.onClick.AddListener(
				()=>{
					// On Finish, the first three required materials and their amounts go to the
					// craft popup. Amounts are cast to int, so 66.4 shows as 66.
					var image = taskContent.GetChild(index).Find("Image").GetComponent<Image>();

					Sprite sprite0 = null, sprite1 = null, sprite2 = null;
					double num0 = 0, num1 = 0, num2 = 0;
					for (int k=0; k<materials.Length; ++k) {
						if (materials[k] > 0) {
							if (sprite0 == null) {
								sprite0 = materialSprites[k];
								num0 = materials[k];
							}
							else if (sprite1 == null) {
								sprite1 = materialSprites[k];
								num1 = materials[k];
							}
							else if (sprite2 == null) {
								sprite2 = materialSprites[k];
								num2 = materials[k];
							}
						}
					}

					// mode 1 is passed when the task's materials array is longer than the number
					// of machines.
					int mode = 0;
					if (materials.Length > FactoryManager.Instance.factoryMachines.Length) {
						mode = 1;
					}
					craftDecorPopup.ShowPopup(
						sprite0, (int)num0,
						sprite1, (int)num1,
						sprite2, (int)num2,
						image.sprite,
						mode,
						() => {
							// Runs once the craft popup confirms. The task is marked finished with
							// no build time, and every slot's amount is subtracted from stock,
							// zeros included.
							factoryOrderTaskData.timeDate = "";
							factoryOrderTaskData.finished = true;
							finishButton.gameObject.SetActive(false);
							for (int k=0; k<materials.Length; ++k) {
								ServiceCenter.Instance.playerData.material.materials[k] -= materials[k];
							}
							trackingService.UpdateObject(ServiceCenter.Instance.playerData.material);
						}
					);

					HideMaterialPopup();
				}
			);
		}
		else {
			// The reward is read once, when the popup is filled, from the random order at this
			// slot index.
			var gold = ServiceCenter.Instance.playerData.randOrderDatas[index].coin;
			claimButton.transform.GetChild(0).GetComponent<Text>().text = templateList.ParseToString(gold);
			claimButton.onClick.RemoveAllListeners();
			claimButton.onClick.AddListener(delegate() {
				// Checked again at click time, since orders may have been removed or stock spent
				// after the popup was filled.
				if (index < 0 || index >= ServiceCenter.Instance.playerData.randOrderDatas.Count) {
					HideMaterialPopup();
					return;
				}

				for (int i=0; i<materials.Length; ++i) {
					if (ServiceCenter.Instance.playerData.material.materials[i] < materials[i]) {
						HideMaterialPopup();
						return;
					}
				}

				// The order is removed before the material and gold updates, so any redraw those
				// updates cause already leaves it out.
				ServiceCenter.Instance.playerData.randOrderDatas.RemoveAt(index);

				SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.claimRandOrderSound);

				HideMaterialPopup();

				factoryOrderTaskData.timeDate = "";
				factoryOrderTaskData.finished = true;
				finishButton.gameObject.SetActive(false);
				for (int i=0; i<materials.Length; ++i) {
					ServiceCenter.Instance.playerData.material.materials[i] -= materials[i];
				}
				trackingService.UpdateObject(ServiceCenter.Instance.playerData.material);

				ServiceCenter.Instance.playerData.gold.value += gold;
				trackingService.UpdateObject(ServiceCenter.Instance.playerData.gold);

				{
					int count = UnityEngine.Random.Range(3, 7);
					for (int i = 0; i < count; ++i)
					{
						// fly to text
						GameObject prefab = Instantiate(fxclaimcoin);
						prefab.SetActive(true);
						prefab.gameObject.transform.SetParent(transform);
						prefab.transform.position = claimButton.transform.position;
						prefab.transform.localScale = Vector3.one;
						float offset = UnityEngine.Random.Range(0.75f, 2);
						offset *= -1.0f;
						float delay = UnityEngine.Random.Range(0.0f, 0.6f);
						prefab.gameObject.transform.DOJump(goldText.transform.position, offset, 1, 1.0f).SetDelay(delay);
						UnityEngine.Object.Destroy(prefab, 1.05f + delay);
					}
				}

				// Generation restarts only when the slots were full (shown by the hidden template)
				// and the sequence is not running; a visible template means a cycle is already
				// under way.
				if (!taskContent.GetChild(taskContent.childCount - 1).gameObject.activeInHierarchy && ServiceCenter.Instance.playerData.canGenerateOrder && !newRanOrderSequence.IsPlaying()) {
					if (ServiceCenter.Instance.playerData.prevRandOrderId == 4) {
						Generate5678RandOrder1Second();
						DOTween.Sequence().AppendInterval(4.1f).AppendCallback(
							() => {
								newRanOrderSequence.Restart(true);
							}
						);
					}
					else {
						newRanOrderSequence.Restart(true);
					}
				}

				if (!TutorialManager.Instance.IsDone)
				{
					if (TutorialManager.Instance.IsCheckpoint)
					{
						TutorialManager.Instance.CheckPoint(claimButton.transform);
					}
					else
					{
						StartCoroutine(TutorialManager.Instance.NextStep(claimButton.transform,false,false,0));
					}
				}

				// Adds one to the FulfillNormalOrder achievement count, then rechecks the
				// achievement notice.
				for (int i=0; i<ServiceCenter.Instance.playerData.achievements.Count; ++i) {
					var achievement = ServiceCenter.Instance.playerData.achievements[i];
					if (achievement.id == Achievement.AchievementType.FulfillNormalOrder.ToString()) {
						achievement.count ++;
						break;
					}
				}

				if (FactorySceneUI.Instance != null)
				{
					FactorySceneUI.Instance.OnAchievementChanged();
				}
			});
		}

		var grid = materialPopup.transform.Find("Grid");
		var gridIndex = 1;
		for (int i=0; i<materials.Length; ++i) {
			if (materials[i] > 0) {
				var gridItem = grid.Find("Material" + gridIndex);
				gridItem.gameObject.SetActive(true);

				var need = factoryOrderTaskData.materials[i];
				var have = ServiceCenter.Instance.playerData.material.materials[i];

				gridItem.Find("Image").GetComponent<Image>().sprite = materialSprites[i];
				gridItem.Find("Need").GetComponentInChildren<Text>().text = templateList.ParseToString(need);
				gridItem.Find("Have").GetComponentInChildren<Text>().text = templateList.ParseToString(have);

				// A row shows the Finish mark instead of the owned amount when stock covers the
				// need or the task is already finished.
				if (need <= have || factoryOrderTaskData.finished) {
					gridItem.Find("Finish").gameObject.SetActive(true);
					gridItem.Find("Have").gameObject.SetActive(false);
				}
				else {
					gridItem.Find("Finish").gameObject.SetActive(false);
					gridItem.Find("Have").gameObject.SetActive(true);
				}

				gridIndex++;
			}
		}
		var restItem = grid.Find("Material" + gridIndex);
		while (restItem != null) {
			restItem.gameObject.SetActive(false);
			gridIndex++;
			restItem = grid.Find("Material" + gridIndex);
		}
	}

	/// <summary>
	/// Turns an item id into its sprite. Example "Decor_1.2(1)": theme 1 comes from the brackets
	/// and the base is "Decor_1.2". Room 1 comes from before the dot, and sprite "Decor_1_2" plus
	/// room 1's theme-1 postfix is read from the Resources atlas "SpriteAtlas/Room1". Returns null
	/// for an empty id or a missing atlas.
	/// </summary>
	public Sprite GetDecorSprite(string decor) {
		if (decor.Length == 0) {
			return null;
		}

		string strNormalDecor = decor;

		int openBracket = strNormalDecor.IndexOf('(');
		int closeBracket = strNormalDecor.IndexOf(')');
		var decorReal = strNormalDecor;
		int theme = 0;
		if (openBracket > -1 && closeBracket > -1 && closeBracket > openBracket) {
			decorReal = strNormalDecor.Substring(0, openBracket);
			// Bracket text that is not a whole number falls back to theme 0.
			if (!int.TryParse(strNormalDecor.Substring(openBracket+1, closeBracket-openBracket-1), out theme)) {
				theme = 0;
			};
		}

		// With more than one underscore, everything from the last underscore on is cut. Example:
		// "Piece_1.2_a" becomes "Piece_1.2"; an id with a single underscore is kept.
		int firstUnderscore = decorReal.IndexOf("_");
		int lastUnderscore = decorReal.LastIndexOf("_");
		if (lastUnderscore > firstUnderscore) {
			decorReal = decorReal.Substring(0, lastUnderscore);
		}

		var parts = decorReal.Split(new char[]{ '.' });

		// The room number is taken from before the dot, with a "Decor_" or "Piece_" prefix
		// removed. An id without a dot has no parts[1].
		var room = int.Parse(parts[0].Replace("Decor_", "").Replace("Piece_", ""));
		var postFix = "";
		var itemPostfixs = decorMaterialScriptable.decorPostFixs;
		// Only the first postfix entry for the room counts. A theme outside 0 to 3, or a room with
		// no entry, leaves the postfix empty.
		for (int i=0; i<itemPostfixs.Count; ++i) {
			if (itemPostfixs[i].room == room) {
				if (theme == 0) {
					postFix = itemPostfixs[i].theme0PostFix;
				}
				else if (theme == 1) {
					postFix = itemPostfixs[i].theme1PostFix;
				}
				else if (theme == 2) {
					postFix = itemPostfixs[i].theme2PostFix;
				}
				else if (theme == 3) {
					postFix = itemPostfixs[i].theme3PostFix;
				}
				break;
			}
		}

		var spriteName = parts[0] + "_" + parts[1] + postFix;
		// The atlas is loaded through Resources on every call.
		var atlas = Resources.Load<SpriteAtlas>("SpriteAtlas/Room" + room);
		if (atlas) {
			return atlas.GetSprite(spriteName);
		}
		
		return null;
	}

	/// <summary>
	/// Same three-step cycle as the sequence built in Start, but with a one-second interval and
	/// four loops, so up to four orders arrive about a second apart. Starting from prevRandOrderId
	/// 4, they take ids 5 to 8 when every loop creates one. Callers restart the ten-second loop 4.1
	/// seconds later.
	/// </summary>
	private void Generate5678RandOrder1Second() {
		float timer = 1f;
		tempRanOrderSequence = DOTween.Sequence()
			.AppendCallback(
				() => {
					cycleStartTime = Time.realtimeSinceStartup;
					if (ServiceCenter.Instance.playerData.isViewOrder) {
						orderWaitingTimerText = null;
					}
					else
					{
						int n = 0;
						for (int i=0; i<taskContent.childCount-1; ++i) {
							if (taskContent.GetChild(i).gameObject.activeSelf) {
								n++;
							}
							else {
								break;
							}
						}

						if (n<nOrderMax) {
							var template = taskContent.GetChild(taskContent.childCount - 1);
							template.gameObject.SetActive(true);
							waitingTimer = DateTime.Now.AddSeconds(timer);
							orderWaitingTimerText = template.GetChild(0).GetComponent<Text>();
						}
						else {
							taskContent.GetChild(taskContent.childCount - 1).gameObject.SetActive(false);
							orderWaitingTimerText = null;
						}
					}
				}
			)
			.AppendInterval(timer)
			.OnUpdate(
				() => {
					if (prevViewOrder != ServiceCenter.Instance.playerData.isViewOrder) {
						if (prevViewOrder) {
							var template = taskContent.GetChild(taskContent.childCount - 1);
							template.gameObject.SetActive(true);
							waitingTimer = DateTime.Now.AddSeconds(timer - (Time.realtimeSinceStartup - cycleStartTime));
							orderWaitingTimerText = template.GetChild(0).GetComponent<Text>();
						}
						prevViewOrder = ServiceCenter.Instance.playerData.isViewOrder;
					}
					else if (!ServiceCenter.Instance.playerData.isViewOrder && orderWaitingTimerText == null) {
						var template = taskContent.GetChild(taskContent.childCount - 1);
						template.gameObject.SetActive(true);
						waitingTimer = DateTime.Now.AddSeconds(timer - (Time.realtimeSinceStartup - cycleStartTime));
						orderWaitingTimerText = template.GetChild(0).GetComponent<Text>();
					}

					if (orderWaitingTimerText != null) {
						TimeSpan ts = waitingTimer.Subtract(System.DateTime.Now);
						if (ts.TotalSeconds > 0) {
							orderWaitingTimerText.text = string.Format("{0:D2}:{1:D2}", ts.Minutes, ts.Seconds + 1);
						}
					}
				}
			)
			.AppendCallback(
				() => {
					if (ServiceCenter.Instance.playerData.isViewOrder) {
						if (ServiceCenter.Instance.playerData.randOrderDatas.Count < nOrderMax) {
							ServiceCenter.Instance.playerData.prevRandOrderId++;
							CreateAllNewRandomOrder(ServiceCenter.Instance.playerData.prevRandOrderId, false);
						}
						orderWaitingTimerText = null;
					}
					else
					{
						int n = 0;
						for (int i=0; i<taskContent.childCount-1; ++i) {
							if (taskContent.GetChild(i).gameObject.activeSelf) {
								n++;
							}
							else {
								break;
							}
						}

						if (n<nOrderMax) {
							SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.newRandOrderSound);
							ServiceCenter.Instance.playerData.prevRandOrderId++;
							CreateAllNewRandomOrder(ServiceCenter.Instance.playerData.prevRandOrderId, true);
						}
						else {
							taskContent.GetChild(taskContent.childCount - 1).gameObject.SetActive(false);
							orderWaitingTimerText = null;
						}
					}
				}
			)
			.SetLoops(4);
	}

	/// <summary>
	/// Calls MoveOutUI and waits three seconds of scaled time while the shipping popup plays. It
	/// then opens the loading cover for RoomScene.
	/// </summary>
	private IEnumerator UIBeforeLoadScene()
	{
		MoveOutUI();

		yield return new WaitForSeconds(3);

		PopupManager.Instance.ShowLoadingCover("RoomScene");
	}

	public void MoveOutUI()
	{
	}

	public IEnumerator MoveInUI()
	{
		yield return new WaitForSeconds(0.1f);
	}

	/// <summary>
	/// Counts down to the moment stored in the task's timeDate, writing minutes and seconds into
	/// the Text. Each wait lasts at most a second and never runs past the deadline. Afterward
	/// timeDate is cleared, the Text hidden and the callback run; a deadline already past skips
	/// straight to that.
	/// </summary>
	private IEnumerator BuildTimer(Text timer, FactoryOrderTaskData factoryOrderTaskData, Action callback) {
		var dt = DateTime.Parse(factoryOrderTaskData.timeDate);
		for (TimeSpan ts = dt.Subtract(System.DateTime.Now); ts.TotalSeconds > 0; ts = dt.Subtract(System.DateTime.Now)) {
			var timerYield = Mathf.Min((float)ts.TotalSeconds, 1f);
			// Only the Minutes and Seconds components are shown, so a wait of an hour or more
			// shows its minutes modulo 60.
			timer.text = string.Format("{0:D2}:{1:D2}", ts.Minutes, ts.Seconds);
			yield return new WaitForSeconds(timerYield);
		}
		factoryOrderTaskData.timeDate = "";
		timer.gameObject.SetActive(false);
		callback();
	}

	/// <summary>
	/// Same countdown display as BuildTimer up to a given moment, with no cleanup or callback at
	/// the end.
	/// </summary>
	private IEnumerator WaitingTimer(Text timer, DateTime dt) {
		for (TimeSpan ts = dt.Subtract(System.DateTime.Now); ts.TotalSeconds > 0; ts = dt.Subtract(System.DateTime.Now)) {
			var timerYield = Mathf.Min((float)ts.TotalSeconds, 1f);
			timer.text = string.Format("{0:D2}:{1:D2}", ts.Minutes, ts.Seconds);
			yield return new WaitForSeconds(timerYield);
		}
	}

	/// <summary>
	/// Runs once a second. It drops expired boosters from playerData, merges the rest by id and
	/// then by the first ten characters of the id. It shows one multiplier badge for each of the
	/// groups "Booster_1.", "Booster_3." and "Booster_4."; the plus icon shows only when nothing is
	/// active.
	/// </summary>
	private IEnumerator CheckBoosters() {
		while (true) {
			bool isBoostCraft = false;
			var now = System.DateTime.Now;
			var boosterTemps = new Dictionary<string, BoosterTemp>();
			var finished = new List<int>();
			for (int i=0; i<ServiceCenter.Instance.playerData.usingBoosters.Count; ++i) {
				var usingBooster = ServiceCenter.Instance.playerData.usingBoosters[i];
				// Repeated ids add their remaining seconds to the first entry's time, but the
				// multiplier comes from the first entry only.
				if (boosterTemps.ContainsKey(usingBooster.id)) {

					var boosterTemp = boosterTemps[usingBooster.id];

					// timeRemaining holds an end moment as text; DateTime.Parse reads it, and its
					// difference from now is the time left.
					TimeSpan ts = System.DateTime.Parse(usingBooster.timeRemaining).Subtract(now);
					if (ts.TotalSeconds <= 0) {
						finished.Add(i);
					}
					else {
						boosterTemp.time += ts.TotalSeconds;
						boosterTemps[usingBooster.id] = boosterTemp;
					}
				}
				else {
					var boosterTemp = new BoosterTemp();

					TimeSpan ts = System.DateTime.Parse(usingBooster.timeRemaining).Subtract(now);
					if (ts.TotalSeconds <= 0) {
						finished.Add(i);
					}
					else {
						boosterTemp.time = ts.TotalSeconds;
						boosterTemp.x = usingBooster.x;
						boosterTemps.Add(usingBooster.id, boosterTemp);

						// Only the first active entry of each id is tested here, which is enough
						// because one active "Booster_3." entry sets the flag.
						if (usingBooster.id.StartsWith("Booster_3.")) {
							isBoostCraft = true;
						}
					}
				}
			}

			// Expired indexes were collected in ascending order, so removing from the end keeps
			// the earlier indexes valid.
			for (int i=finished.Count-1; i>=0; --i) {
				ServiceCenter.Instance.playerData.usingBoosters.RemoveAt(finished[i]);
			}

			var usingBoostersTemp = new List<KeyValuePair<string, BoosterTemp>>(boosterTemps);

			var boosterGroups = new Dictionary<string, BoosterTemp>();
			for (int i = 0; i < usingBoostersTemp.Count; ++i)
			{
				KeyValuePair<string, BoosterTemp> pair = usingBoostersTemp[i];

				// Ten characters cover a prefix such as "Booster_1.". Example: "Booster_1.2" at x2
				// and "Booster_1.5" at x3 form the group "Booster_1." at x5, which keeps the
				// shorter remaining time.
				string id = pair.Key.Substring(0, 10);

				if (boosterGroups.ContainsKey(id)) {
					var group  = boosterGroups[id];

					if (pair.Value.time < group.time) {
						group.time = pair.Value.time;
					}

					group.x += pair.Value.x;

					boosterGroups[id] = group;
				}
				else {
					var boosterTemp = new BoosterTemp();
					boosterTemp.time = pair.Value.time;
					boosterTemp.x = pair.Value.x;
					boosterGroups.Add(id, boosterTemp);
				}
			}
			boosterTemps.Clear();
			usingBoostersTemp.Clear();


			IsBoostCraft = isBoostCraft;

			// All three badges are hidden first and shown again only for groups present this
			// second, so a booster that ended loses its badge.
			if (boosterGroups.Keys.Count > 0) {
				boosterPlus.SetActive(false);
				var kvps = new List<KeyValuePair<string, BoosterTemp>>(boosterGroups);

				booster1ValueText.transform.parent.gameObject.SetActive(false);
				booster3ValueText.transform.parent.gameObject.SetActive(false);
				booster4ValueText.transform.parent.gameObject.SetActive(false);
				for (int i=0; i<kvps.Count; ++i) {
					if (kvps[i].Key == "Booster_1.") {
						booster1ValueText.text = "x" + kvps[i].Value.x;
						booster1ValueText.transform.parent.gameObject.SetActive(true);
					}
					else if (kvps[i].Key == "Booster_3.") {
						booster3ValueText.text = "x" + kvps[i].Value.x;
						booster3ValueText.transform.parent.gameObject.SetActive(true);
					}
					else if (kvps[i].Key == "Booster_4.") {
						booster4ValueText.text = "x" + kvps[i].Value.x;
						booster4ValueText.transform.parent.gameObject.SetActive(true);
					}
				}
			}
			else {
				boosterPlus.SetActive(true);

				booster1ValueText.transform.parent.gameObject.SetActive(false);
				booster3ValueText.transform.parent.gameObject.SetActive(false);
				booster4ValueText.transform.parent.gameObject.SetActive(false);
			}

			yield return new WaitForSeconds(1);
		}
	}

	/// <summary>
	/// Opens the map popup only from the map unlock level on; below it the call does nothing.
	/// </summary>
	public void GetNewOrder() {
		if (ServiceCenter.Instance.playerData.houseValue.level < openMapUnlock) {
			return;
		}

		mapPopup.ShowPopup();
	}

	/// <summary>
	/// Fills and opens the buy dialog for a machine. The cost is captured now and the confirm
	/// button is enabled from current gold. On click, gold is checked again before Buy, so a click
	/// with too little gold does nothing.
	/// </summary>
	public void ShowNewMachinePopup(FactoryMachine factoryMachine) {
		SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
		var cost = factoryMachine.costUnlock;
		newMachineCostText.text = templateList.ParseToString(cost);
		newMachineImage.sprite = factoryMachine.resultImage.transform.Find("Image").GetComponent<Image>().sprite;
		newMachineImage.SetNativeSize();
		newMachineNameText.text = "Buy " + factoryMachine.machineName + "?";
		newMachineConfirmButton.onClick.RemoveAllListeners();
		newMachineConfirmButton.onClick.AddListener(
			() => {
				SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
				if (ServiceCenter.Instance.playerData.gold.value >= cost) {
					factoryMachine.Buy();
					newMachinePopup.SetActive(false);
					if (!TutorialManager.Instance.IsDone)
					{
						if (TutorialManager.Instance.IsCheckpoint)
						{
							TutorialManager.Instance.CheckPoint(newMachineConfirmButton.transform);
						}
						else
						{
							StartCoroutine(TutorialManager.Instance.NextStep(newMachineConfirmButton.transform,false,false,0));

						}
					}
				}
			}
		);
		newMachineCloseButton.onClick.RemoveAllListeners();
		newMachineCloseButton.onClick.AddListener(
			() => {
				SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
			}
		);

		if (ServiceCenter.Instance.playerData.gold.value >= cost) {
			newMachineConfirmButton.interactable = true;
		}
		else {
			newMachineConfirmButton.interactable = false;
		}

		newMachinePopup.SetActive(true);
	}

	/// <summary>
	/// Fills and opens the upgrade dialog for a machine. firstShow is false when the dialog redraws
	/// itself after an upgrade; the opening sound is then skipped and a skin change is celebrated.
	/// </summary>
	public void ShowUpgradeMachinePopup(FactoryMachine factoryMachine, bool firstShow = true) {
		if (firstShow) {
			SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
		}
		var cost = factoryMachine.GetCurrentUpgradeCost();
		upgradeMachineCostText.text = templateList.ParseToString(cost);
		machineLevelText.text = "Lv. " + factoryMachine.currentLevel;

		var nextSpriteLevel = factoryMachine.GetNextSpriteLevel();
		nextMachineLevelText.text = "" + nextSpriteLevel;

		// The bar shows progress from the previous to the next skin level; with no higher skin
		// level left it is drawn empty.
		if (nextSpriteLevel > factoryMachine.currentLevel) {
			machineLevelBar.SetBarValue(factoryMachine.currentLevel, factoryMachine.GetPrevSpriteLevel(), nextSpriteLevel);
		}
		else {
			machineLevelBar.SetBarValue(0, 0, 1);
		}

		var currentDuration = factoryMachine.GetCurrentDuration();
		// Shows the change in cycle time, negative when the next level is faster. Example: 2.0 s
		// now and 1.8 s next show "2.0s" and "-0.2s". At 1 second or less the next value reads
		// "MAX".
		var durationChange = factoryMachine.GetNextDuration() - currentDuration;

		var currentRevenue = factoryMachine.GetCurrentRevenueNonBooster();
		var nextRevenue = factoryMachine.GetNextRevenueNonBooster() - currentRevenue;

		machineCurrentSpeedText.text = currentDuration.ToString("0.0s");
		if (currentDuration > 1) {
			machineNextSpeedText.text = durationChange.ToString("0.0s");
			machineNextSpeedText.gameObject.SetActive(true);
		}
		else {
			machineNextSpeedText.text = "MAX";
			machineNextSpeedText.gameObject.SetActive(true);
		}
		machineCurrentOutputText.text = templateList.ParseToString(currentRevenue);
		machineNextOutputText.text = "+" + templateList.ParseToString(nextRevenue);
		machineCurrentExpText.text = "+" + templateList.ParseToString(ServiceCenter.Instance.GetHouseValueFromMachine(factoryMachine.materialID, factoryMachine.currentLevel));

		// materialID is 1-based, so skeleton i belongs to materialID i + 1. Only that skeleton is
		// shown, set to the machine's current skin and looping idle.
		for (int i = 0; i < FactoryManager.Instance.factoryMachines.Length; ++i)
		{
			if (i + 1 == factoryMachine.materialID)
			{
				var skeletonGraphic = upgradeMachineSkeletons[i];
				skeletonGraphic.gameObject.SetActive(true);
				var currentSkin = skeletonGraphic.Skeleton.Skin.name;
				var newSkin = factoryMachine.GetSkinName();
				skeletonGraphic.Skeleton.SetSkin(newSkin);

				skeletonGraphic.Skeleton.SetSlotsToSetupPose();
				skeletonGraphic.AnimationState.Apply(skeletonGraphic.Skeleton);
				skeletonGraphic.AnimationState.SetAnimation(0, "idle", true);

				// Only after an upgrade and only when the skin name changed: a sound, particles,
				// and a punch that restores the original scale when killed.
				if (!firstShow && currentSkin != newSkin)
				{
					SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.upgradeMachineSkinSound);
					upgradeMachineNewSkinFx.Play();

					var vScale = skeletonGraphic.transform.localScale;
					skeletonGraphic.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 0), 0.5f,2).OnKill(
						() => {
							skeletonGraphic.transform.localScale = vScale;
						}
					);
				}
			}
			else
			{
				upgradeMachineSkeletons[i].gameObject.SetActive(false);
			}
		}

		var panel = upgradeMachinePopup.transform.GetChild(0);
		// Panel titles Title1 to Title8 follow the same 1-based materialID.
		for (int i=0; i<8; ++i) {
			if (i + 1 == factoryMachine.materialID)
			{
				panel.Find("Title" + (i + 1)).gameObject.SetActive(true);
			}
			else {
				panel.Find("Title" + (i + 1)).gameObject.SetActive(false);
			}
		}

		materialUpgradeImage.sprite = factoryMachine.resultImage.transform.Find("Image").GetComponent<Image>().sprite;
		materialUpgradeImage.SetNativeSize();
		upgradeMachineConfirmButton.onClick.RemoveAllListeners();
		upgradeMachineConfirmButton.onClick.AddListener(
			() => {
				SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
				// Gold is checked again at click time against the cost captured when the dialog
				// was filled.
				if (ServiceCenter.Instance.playerData.gold.value >= cost) {
					factoryMachine.Upgrade();

					Vector3 endPosition = houseValueText.transform.position;
					endPosition.z = 0;
					Vector3 endPosition2 = upgradeMachineExpFx.transform.position;
					endPosition2.z = 0;
					var angle = Vector2.SignedAngle(endPosition - endPosition2, Vector2.up);
					int count = 1;
					for (int i = 0; i < count; ++i)
					{
						// fly to text
						GameObject prefab = Instantiate(upgradeMachineExpFx);
						prefab.SetActive(true);
						prefab.gameObject.transform.SetParent(transform.GetChild(1));
						prefab.transform.localScale = upgradeMachineExpFx.transform.localScale;
						prefab.transform.position = endPosition2;
						float offset = UnityEngine.Random.Range(0.75f, 2);
						if (UnityEngine.Random.Range(0, 10) % 2 == 0) {
							offset *= -1.0f;
						}
						float delay = UnityEngine.Random.Range(0.0f, 0.6f);
						// DOJump lifts along world Y, which gives no sideways curve when the path
						// points within 45 degrees of straight up. In that case a helper object
						// jumps with x and y swapped, and the effect copies its position back
						// swapped, so the arc bends sideways.
						if (angle < 45 && angle > -45) {
							var virtualJump = new GameObject();
							virtualJump.transform.SetParent(transform);
							virtualJump.transform.localScale = upgradeMachineExpFx.transform.localScale;
							virtualJump.transform.position = new Vector2(endPosition2.y, endPosition2.x);

							virtualJump.transform.DOJump(new Vector3(endPosition.y, endPosition.x), offset, 1, 1.0f).SetDelay(delay).OnUpdate( 
								() => {
									prefab.transform.position = new Vector3(virtualJump.transform.position.y, virtualJump.transform.position.x, 0);
								}
							);

							Destroy(virtualJump, 1.05f + delay);
						}
						else {
							prefab.gameObject.transform.DOJump(endPosition, offset, 1, 1.0f).SetDelay(delay);
						}
						Destroy(prefab, 1.05f + delay);
					}
					// Redraws the dialog for the new level with firstShow false.
					ShowUpgradeMachinePopup(factoryMachine, false);
				}
			}
		);
		// Confirm is enabled only while the machine's upgrade-available image is active.
		upgradeMachineConfirmButton.interactable = factoryMachine.upgradeAvailableImage.gameObject.activeInHierarchy;
		upgradeMachineCloseButton.onClick.RemoveAllListeners();
		upgradeMachineCloseButton.onClick.AddListener(
			() => {
				SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
				SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
				// Closing hands off to the machine's LateUpgrade coroutine.
				StartCoroutine(factoryMachine.LateUpgrade());
			}
		);

		upgradeMachinePopup.SetActive(true);
	}

	/// <summary>
	/// Counts as showing while its scale is above 0.1, so a popup still shrinking for a moment
	/// counts as showing.
	/// </summary>
	public bool IsMaterialPopupShowing() {
		return materialPopup.transform.localScale.x > 0.1f;
	}

	public void ShowStoragePopup() {
		storagePopup.ShowPopup();
	}

	public void ShowOrderPreview() {
		OrderPreviewPopup.Instance.ShowPopup(0);
	}

	public void ShowSettingPopup() {
		// Login is disabled once a player id is stored under "PLAYERFBID" in PlayerPrefs.
		if (PlayerPrefs.GetString("PLAYERFBID", "").Length > 0) {
			facebookLoginButton.interactable = false;
		}
		else {
			facebookLoginButton.interactable = true;
		}

		if (SoundManager.Instance.soundAudioSource.mute) {
			soundOnButton.SetActive(false);
			soundOffButton.SetActive(true);
		}
		else {
			soundOnButton.SetActive(true);
			soundOffButton.SetActive(false);
		}

		if (SoundManager.Instance.musicAudioSource.mute) {
			musicOnButton.SetActive(false);
			musicOffButton.SetActive(true);
		}
		else {
			musicOnButton.SetActive(true);
			musicOffButton.SetActive(false);
		}
		settingPopup.SetActive(true);
		SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
	}

	public void CloseSettingPopup() {
		settingPopup.SetActive(false);
		SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
	}

	/// <summary>
	/// Shows the unlock panel for materials 2 and up; material 1 returns before anything is shown.
	/// One MaterialN child per machine is shown for this id, and the message's X is replaced with
	/// the material's name.
	/// </summary>
	public void ShowNewMaterialUnlockPopup(int materialID) {
		if (materialID == 1) {
			return;
		}
		materialUnlockPanel.SetActive(true);

		SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);

		var panel = materialUnlockPanel.transform.GetChild(0);
		for (int i=0; i<FactoryManager.Instance.factoryMachines.Length; ++i) {
			var t =	panel.Find("Material" + (i+1));
			if (materialID == i+1) {
				t.gameObject.SetActive(true);
			}
			else {
				t.gameObject.SetActive(false);
			}
		}

		var tempStr = "Congratulations ! You have unlocked X. Now you can craft furniture with new designs. Let's explore them! ;)";

		if (materialID == 1) {
			tempStr = tempStr.Replace("X", "Wood");
		}
		else if (materialID == 2) {
			tempStr = tempStr.Replace("X", "Paint");
		}
		else if (materialID == 3) {
			tempStr = tempStr.Replace("X", "Fabric");
		}
		else if (materialID == 4) {
			tempStr = tempStr.Replace("X", "Metal");
		}
		else if (materialID == 5) {
			tempStr = tempStr.Replace("X", "Cotton");
		}
		else if (materialID == 6) {
			tempStr = tempStr.Replace("X", "Glass");
		}
		else if (materialID == 7) {
			tempStr = tempStr.Replace("X", "Bamboo");
		}
		else if (materialID == 8) {
			tempStr = tempStr.Replace("X", "Flower");
		}
		panel.Find("Text").GetComponent<Text>().text = tempStr;
	}

	public void CloseNewMaterialUnlockPopup() {
		SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
		materialUnlockPanel.SetActive(false);
		SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
	}

	/// <summary>
	/// Swaps the two avatar images into order-view positions without changing any state.
	/// </summary>
	public void ViewOrderNow() {
		nonOrderImage.transform.DOMove(vAvatarOrg, 0.5f);
		orderInfoAvatar.transform.DOMove(vNonOrderOrg, 0.5f);
	}

	public void LoginFB() {
		FBManager.Instance.Login();
		SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
	}

	public void SoundOn() {
		SoundManager.Instance.soundAudioSource.mute = false;
		soundOnButton.SetActive(true);
		soundOffButton.SetActive(false);
		SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
	}

	public void SoundOff() {
		SoundManager.Instance.soundAudioSource.mute = true;
		soundOnButton.SetActive(false);
		soundOffButton.SetActive(true);
	}

	public void MusicOn() {
		SoundManager.Instance.musicAudioSource.mute = false;
		musicOnButton.SetActive(true);
		musicOffButton.SetActive(false);
		SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
	}

	public void MusicOff() {
		SoundManager.Instance.musicAudioSource.mute = true;
		musicOnButton.SetActive(false);
		musicOffButton.SetActive(true);
	}

	public void Rate() {
		SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
		Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.craftory");
	}

	public void Fanpage() {
		SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
		Application.OpenURL("https://www.facebook.com/example-craftory-page/");
	}

	public void Instagram() {
		SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
		Application.OpenURL("https://www.facebook.com/example-craftory-page/");
	}

	/// <summary>
	/// Flies a copy of the preview popup's avatar to the random-view image, with the same
	/// sideways-arc handling as the upgrade effect; the copy is destroyed just after landing.
	/// </summary>
	public void OrderFly() {
		Vector3 endPosition = nonOrderImage.transform.position;
		endPosition.z = 0;
		Vector3 endPosition2 = OrderPreviewPopup.Instance.avatarImage.transform.position;
		endPosition2.z = 0;

		var angle = Vector2.SignedAngle(endPosition - endPosition2, Vector2.up);

		GameObject prefab = Instantiate(avatarFirstOrder);
		prefab.GetComponent<Image>().sprite = OrderPreviewPopup.Instance.avatarImage.sprite;
		prefab.SetActive(true);
		prefab.gameObject.transform.SetParent(transform);
		prefab.transform.localScale = Vector3.one;
		prefab.transform.position = endPosition2;
		float offset = UnityEngine.Random.Range(0.75f, 2);
		if (UnityEngine.Random.Range(0, 10) % 2 == 0) {
			offset *= -1.0f;
		}
		float delay = UnityEngine.Random.Range(0.0f, 0.6f);
		if (angle < 45 && angle > -45) {
			var virtualJump = new GameObject();
			virtualJump.transform.SetParent(transform);
			virtualJump.transform.localScale = Vector3.one;
			virtualJump.transform.position = new Vector2(endPosition2.y, endPosition2.x);

			virtualJump.transform.DOJump(new Vector3(endPosition.y, endPosition.x), offset, 1, 1.0f).SetDelay(delay).OnUpdate( 
				() => {
					prefab.transform.position = new Vector3(virtualJump.transform.position.y, virtualJump.transform.position.x, 0);
				}
			);

			Destroy(virtualJump, 1.05f + delay);
		}
		else {
			prefab.gameObject.transform.DOJump(endPosition, offset, 1, 1.0f).SetDelay(delay);
		}
		Destroy(prefab, 1.05f + delay);
	}

	/// <summary>
	/// Flies one copy of the tutorial booster object to the first booster badge, using the same arc
	/// handling.
	/// </summary>
	public void BoosterFly() {
		GameObject prefab0 = tutorialBooster.gameObject;

		Vector3 endPosition = booster1ValueText.transform.position;
		endPosition.z = 0;
		Vector3 endPosition2 = tutorialBooster.position;
		endPosition2.z = 0;

		var angle = Vector2.SignedAngle(endPosition - endPosition2, Vector2.up);

		for (int i=0; i<1; ++i) {
			GameObject prefab = Instantiate(prefab0);
			prefab.SetActive(true);
			prefab.gameObject.transform.SetParent(transform);
			prefab.transform.localScale = prefab0.transform.localScale;
			prefab.transform.position = endPosition2;
			float offset = UnityEngine.Random.Range(0.75f, 2);
			if (UnityEngine.Random.Range(0, 10) % 2 == 0) {
				offset *= -1.0f;
			}
			float delay = UnityEngine.Random.Range(0.0f, 0.6f);
			if (angle < 45 && angle > -45) {
				var virtualJump = new GameObject();
				virtualJump.transform.SetParent(transform);
				virtualJump.transform.localScale = prefab0.transform.localScale;
				virtualJump.transform.position = new Vector2(endPosition2.y, endPosition2.x);

				virtualJump.transform.DOJump(new Vector3(endPosition.y, endPosition.x), offset, 1, 1.0f).SetDelay(delay).OnUpdate( 
					() => {
						prefab.transform.position = new Vector3(virtualJump.transform.position.y, virtualJump.transform.position.x, 0);
					}
				);

				Destroy(virtualJump, 1.05f + delay);
			}
			else {
				prefab.gameObject.transform.DOJump(endPosition, offset, 1, 1.0f).SetDelay(delay);
			}
			Destroy(prefab, 1.05f + delay);
		}
	}

	/// <summary>
	/// Weighted gold per second of every bought machine. Unlike CreateAllNewRandomOrder, it checks
	/// every machine instead of stopping at the first unbought one, and it does not apply
	/// goldPerSecFactor.
	/// </summary>
	public double GetCurrentGoldPerSec() {
		var total = 0d;
		for (int i=0; i<FactoryManager.Instance.factoryMachines.Length; ++i) {
			if (FactoryManager.Instance.factoryMachines[i].currentLevel > 0) {
				total += (FactoryManager.Instance.factoryMachines[i].GetCurrentRevenueNonBooster() / FactoryManager.Instance.factoryMachines[i].GetCurrentDuration()) * materialGoldFactors[i];
			}
		}
		return total;
	}

	/// <summary>
	/// Five copies of characterMax's first child fly to the storage text, and each landing punches
	/// the storage icon. One second later, material slot 0 is set to exactly 25.
	/// </summary>
	public void MaterialFromMax() {
		GameObject prefab0 = characterMax.GetChild(0).gameObject;

		var posEndAngle = storageText.transform.position;
		// Both ends are taken as screen points from GetOverlayPosition, and the copies are
		// parented under PopupManager.
		posEndAngle = GetOverlayPosition((RectTransform)storageText.transform);
		posEndAngle.z = 0;
		var posStartAngle = characterMax.position;
		posStartAngle = GetOverlayPosition((RectTransform)characterMax);
		posStartAngle.z = 0;

		var angle = Vector2.SignedAngle(posEndAngle - posStartAngle, Vector2.up);

		for (int i=0; i<5; ++i) {
			GameObject prefab = Instantiate(prefab0);
			prefab.SetActive(true);
			prefab.gameObject.transform.SetParent(PopupManager.Instance.transform);
			prefab.transform.localScale = prefab0.transform.localScale;
			prefab.transform.position = posStartAngle;
			float offset = UnityEngine.Random.Range(0.75f, 2);
			if (UnityEngine.Random.Range(0, 10) % 2 == 0) {
				offset *= -1.0f;
			}
			float delay = UnityEngine.Random.Range(0.0f, 0.6f);
			if (angle < 45 && angle > -45) {
				var virtualJump = new GameObject();
				virtualJump.transform.SetParent(transform);
				virtualJump.transform.localScale = prefab0.transform.localScale;
				virtualJump.transform.position = new Vector2(posStartAngle.y, posStartAngle.x);

				virtualJump.transform.DOJump(new Vector3(posEndAngle.y, posEndAngle.x), offset, 1, 1.0f).SetDelay(delay).OnUpdate( 
					() => {
						prefab.transform.position = new Vector3(virtualJump.transform.position.y, virtualJump.transform.position.x, 0);
					}
				).OnComplete(
					() => {
						// A landing while the punch is still running restarts it, so several
						// landings give one punch rather than stacked scales.
						if (DOTween.IsTweening("StoragePunch", true)) {
							Instance.storageText.transform.parent.DORestart();
						}
						else {
							Instance.storageText.transform.parent.DOPunchScale(new Vector3(0.5f, 0.5f, 0), 0.3f,2).OnKill(
								() => {
									Instance.storageText.transform.parent.localScale = Vector3.one;
								}
							).SetId("StoragePunch");
						}
					}
				);

				Destroy(virtualJump, 1.05f + delay);
			}
			else {
				prefab.gameObject.transform.DOJump(posEndAngle, offset, 1, 1.0f).SetDelay(delay).OnComplete(
					() => {
						if (DOTween.IsTweening("StoragePunch", true)) {
							Instance.storageText.transform.parent.DORestart();
						}
						else {
							Instance.storageText.transform.parent.DOPunchScale(new Vector3(0.5f, 0.5f, 0), 0.3f,2).OnKill(
								() => {
									Instance.storageText.transform.parent.localScale = Vector3.one;
								}
							).SetId("StoragePunch");
						}
					}
				);
			}
			Destroy(prefab, 1.05f + delay);
		}
		DOTween.Sequence().AppendInterval(1.0f).AppendCallback(
			() => {
				ServiceCenter.Instance.playerData.material.materials[0] = 25;
				trackingService.UpdateObject(ServiceCenter.Instance.playerData.material);
			}
		);
	}

	/// <summary>
	/// Four copies fly from the tutorial customer to the random-view image. One second later, four
	/// random orders are created with consecutive ids, each redrawing the slots.
	/// </summary>
	public void PaperFromCustomer() {
		GameObject prefab0 = tutorialCustomer.GetChild(0).gameObject;

		Vector3 endPosition = nonOrderImage.transform.position;
		endPosition = GetOverlayPosition((RectTransform)nonOrderImage.transform);
		endPosition.z = 0;
		Vector3 endPosition2 = tutorialCustomer.position;
		endPosition2 = GetOverlayPosition((RectTransform)tutorialCustomer);
		endPosition2.z = 0;

		var angle = Vector2.SignedAngle(endPosition - endPosition2, Vector2.up);

		for (int i=0; i<4; ++i) {
			GameObject prefab = Instantiate(prefab0);
			prefab.SetActive(true);
			prefab.gameObject.transform.SetParent(PopupManager.Instance.transform);
			prefab.transform.localScale = prefab0.transform.localScale;
			prefab.transform.position = endPosition2;
			float offset = UnityEngine.Random.Range(0.75f, 2);
			if (UnityEngine.Random.Range(0, 10) % 2 == 0) {
				offset *= -1.0f;
			}
			float delay = UnityEngine.Random.Range(0.0f, 0.6f);
			if (angle < 45 && angle > -45) {
				var virtualJump = new GameObject();
				virtualJump.transform.SetParent(PopupManager.Instance.transform);
				virtualJump.transform.localScale = prefab0.transform.localScale;
				virtualJump.transform.position = new Vector2(endPosition2.y, endPosition2.x);

				virtualJump.transform.DOJump(new Vector3(endPosition.y, endPosition.x), offset, 1, 1.0f).SetDelay(delay).OnUpdate( 
					() => {
						prefab.transform.position = new Vector3(virtualJump.transform.position.y, virtualJump.transform.position.x, 0);
					}
				);

				Destroy(virtualJump, 1.05f + delay);
			}
			else {
				prefab.gameObject.transform.DOJump(endPosition, offset, 1, 1.0f).SetDelay(delay);
			}
			Destroy(prefab, 1.05f + delay);
		}

		DOTween.Sequence().AppendInterval(1.0f).AppendCallback(
			() => {
				ServiceCenter.Instance.playerData.prevRandOrderId++;
				CreateAllNewRandomOrder(ServiceCenter.Instance.playerData.prevRandOrderId);

				ServiceCenter.Instance.playerData.prevRandOrderId++;
				CreateAllNewRandomOrder(ServiceCenter.Instance.playerData.prevRandOrderId);

				ServiceCenter.Instance.playerData.prevRandOrderId++;
				CreateAllNewRandomOrder(ServiceCenter.Instance.playerData.prevRandOrderId);

				ServiceCenter.Instance.playerData.prevRandOrderId++;
				CreateAllNewRandomOrder(ServiceCenter.Instance.playerData.prevRandOrderId);
			}
		);
	}

	/// <summary>
	/// Starts order generation, running the one-second variant first when prevRandOrderId is 4,
	/// then reports the tutorial completion event. canGenerateOrder is not checked here.
	/// </summary>
	public void CanGenerateOrder() {
		if (!newRanOrderSequence.IsPlaying()) {
			if (ServiceCenter.Instance.playerData.prevRandOrderId == 4) {
				Generate5678RandOrder1Second();
				DOTween.Sequence().AppendInterval(4.1f).AppendCallback(
					() => {
						newRanOrderSequence.Restart(true);
					}
				);
			}
			else {
				newRanOrderSequence.Restart(true);
			}
		}
		ServiceCenter.Instance.AnalyticTracking(ServiceCenter.TRACKINGEVENTS.TUT1_Completed);
	}

	/// <summary>
	/// Coroutine: after 10 seconds it closes the open dialogs and shows the achievement button.
	/// </summary>
	public IEnumerator EnableAchievement() {
		yield return new WaitForSeconds(10);
		HideAllPopup();
		achievementButton.SetActive(true);
	}

	/// <summary>
	/// True only if a stored order with id 1 has every task finished; such an order with no tasks
	/// also counts as finished.
	/// </summary>
	public bool IsOrder1Finish() {
		for (int i = 0; i < ServiceCenter.Instance.playerData.factoryOrderDatas.Count; ++i)
		{
			var factoryOrderData = ServiceCenter.Instance.playerData.factoryOrderDatas[i];
			if (factoryOrderData.id == 1) {
				int n = 0;
				for (int k=0; k<factoryOrderData.factoryOrderTaskDatas.Count; ++k) {
					if (factoryOrderData.factoryOrderTaskDatas[k].finished) {
						n++;
					}
				}
				if (n == factoryOrderData.factoryOrderTaskDatas.Count) {
					return true;
				}
				break;
			}
		}
		return false;
	}

	/// <summary>
	/// Checks every stored map order, whatever its id, and returns true as soon as an unfinished
	/// task has all its required materials in stock.
	/// </summary>
	public bool IsOrder1AnyTaskHighlight() {
		for (int i = 0; i < ServiceCenter.Instance.playerData.factoryOrderDatas.Count; ++i)
		{
			var factoryOrderData = ServiceCenter.Instance.playerData.factoryOrderDatas[i];
			for (int k=0; k<factoryOrderData.factoryOrderTaskDatas.Count; ++k) {
				var factoryOrderTaskData = factoryOrderData.factoryOrderTaskDatas[k];
				if (!factoryOrderTaskData.finished) {
					var materials = factoryOrderTaskData.materials;
					bool bFinishMaterials = true;
					for (int j=0; j<materials.Length; ++j) {
						if (materials[j] > 0) {
							if (materials[j] > ServiceCenter.Instance.playerData.material.materials[j]) {
								bFinishMaterials = false;
								break;
							}
						}
					}
					if (bFinishMaterials) {
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Like IsOrder1AnyTaskHighlight, but also true when every task of a stored order is finished,
	/// including an order with no tasks.
	/// </summary>
	public bool IsOrder1AnyTaskHighlightOrFinish() {
		for (int i = 0; i < ServiceCenter.Instance.playerData.factoryOrderDatas.Count; ++i)
		{
			var factoryOrderData = ServiceCenter.Instance.playerData.factoryOrderDatas[i];
			int n = 0;
			for (int k=0; k<factoryOrderData.factoryOrderTaskDatas.Count; ++k) {
				var factoryOrderTaskData = factoryOrderData.factoryOrderTaskDatas[k];
				if (!factoryOrderTaskData.finished) {
					var materials = factoryOrderTaskData.materials;
					bool bFinishMaterials = true;
					for (int j=0; j<materials.Length; ++j) {
						if (materials[j] > 0) {
							if (materials[j] > ServiceCenter.Instance.playerData.material.materials[j]) {
								bFinishMaterials = false;
								break;
							}
						}
					}
					if (bFinishMaterials) {
						return true;
					}
				}
				else {
					n++;
				}
			}
			if (n == factoryOrderData.factoryOrderTaskDatas.Count) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True if the first task of any random order is unfinished and affordable; drives the
	/// random-view notice.
	/// </summary>
	public bool IsAnyRandOrderHighlight() {
		for (int i=0; i<ServiceCenter.Instance.playerData.randOrderDatas.Count; ++i) {
			var randOrderData = ServiceCenter.Instance.playerData.randOrderDatas[i];
			var factoryOrderTaskData = randOrderData.factoryOrderTaskDatas[0];
			if (!factoryOrderTaskData.finished) {
				var materials = factoryOrderTaskData.materials;
				bool bFinishMaterials = true;
				for (int j=0; j<materials.Length; ++j) {
					if (materials[j] > 0) {
						if (materials[j] > ServiceCenter.Instance.playerData.material.materials[j]) {
							bFinishMaterials = false;
							break;
						}
					}
				}
				if (bFinishMaterials) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Closes the machine dialogs, the factory upgrade popup and the craft popup when they are
	/// open.
	/// </summary>
	public void HideAllPopup() {
		if (newMachinePopup.activeInHierarchy) {
			newMachinePopup.SetActive(false);
		}
		if (upgradeMachinePopup.activeInHierarchy) {
			upgradeMachinePopup.SetActive(false);
		}
		if (UpgradeFactoryPopup.Instance.IsShowing()) {
			UpgradeFactoryPopup.Instance.ClosePopup();
		}
		if (craftDecorPopup.IsShowing()) {
			craftDecorPopup.ClosePopup();
		}
	}

	public void ShowStory() {
		storyGameobject.SetActive(true);
	}

	public void CloseStory() {
		storyGameobject.SetActive(false);
	}

	public void PlayButtonSound() {
		SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
	}

	/// <summary>
	/// Returns the screen position of the rect's center. GetWorldCorners fills bottom-left,
	/// top-left, top-right and bottom-right, so x is the mean of the top corners and y the mean of
	/// the left corners. The point is then projected with Camera.main.
	/// </summary>
	public Vector3 GetOverlayPosition(RectTransform rectTransform) {
		Vector3[] fourCorners = new Vector3[4];
		rectTransform.GetWorldCorners(fourCorners);
		Vector3 pos = new Vector3(
			((fourCorners[1].x + fourCorners[2].x) * 0.5f),
			((fourCorners[0].y + fourCorners[1].y) * 0.5f),
			0
		);
		return Camera.main.WorldToScreenPoint(pos);
	}

	/// <summary>
	/// Unclamped linear blend of two doubles: t 0 gives a, t 1 gives b, and a larger t overshoots
	/// past b. Example: a 100, b 200 and t 0.25 give 125.
	/// </summary>
	public static double Lerp(double a, double b, float t) {
		return (1 - t) * a + t * b;
	}
}
