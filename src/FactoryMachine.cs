/*
 * Runs one production machine in the factory scene. A level-based cooldown counts down in Update,
 * and each time it reaches zero the machine adds its revenue to an uncollected pile, which is
 * mirrored into the player's machine storage. Taps shorten the cooldown. Tapping the result image,
 * or boost-craft mode, moves the pile into the player's material totals with a flying-icon effect.
 * Start or Buy obtains the tracking service that CollectResult, Upgrade and LateUpgrade rely on.
 * Upgrade raises the level, and LateUpgrade then refreshes skin, sprite and position. Cost,
 * duration and revenue are all derived from the level and scaled by factory upgrades and active
 * boosters.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Spine.Unity;
using Spine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;

/// <summary>
/// One visual and revenue tier of a machine. Every loop over these entries stops at the first entry
/// whose levelUnlock is above the level in question, so the array must be sorted by ascending
/// levelUnlock.
/// </summary>
[System.Serializable]
public struct MachineUnlockSprite
{
    public string unlockTime;
    public Sprite sprite;
    /// <summary>
    /// Multiplier applied in GetRevenue once the machine's level reaches levelUnlock; the last
    /// reached entry replaces earlier ones rather than stacking with them.
    /// </summary>
    public float revFactor;
    public int levelUnlock;
    /// <summary>
    /// Spine skin name applied to the skeleton while this tier is the highest one reached.
    /// </summary>
    public string skin;
}

public class FactoryMachine : MonoBehaviour
{
    /// <summary>
    /// Level 0 means the machine is not bought yet: Update, OnTap and GetOfflineResult all do
    /// nothing at level 0.
    /// </summary>
    public int currentLevel;
    public bool canBuy;
    public string machineName = "";
    public MachineUnlockSprite[] machineUnlockSprites;
    public Sprite[] levelSprites;
    public Sprite[]  resultSprites;
    /// <summary>
    /// One-based index into the per-material arrays of the saved data (storage, levels, unlocked
    /// flags, material totals), so every array access uses materialID - 1.
    /// </summary>
    public int materialID = 1;
    /// <summary>
    /// Seconds removed from the cooldown per tap, before OnTap truncates the timer to a whole
    /// number.
    /// </summary>
    public float tapReduceDefault = 0.5f;
    public GameObject fxCollect;
    public ParticleSystem fxTap;
    public GameObject fxNewResult;
    public PowerBar2 coolDownBar;
    public Image progressImage;
    public Button upgradeButton;
    public Text currentEarnText;
    public BuyMachineButton buyMachineButton;
    public Button buyButton;
    public Text resultNumberText;
    public Text levelText;
    public Image upgradeAvailableImage;
    public DOTweenAnimation collectResultTween;
    public DOTweenAnimation newResultTween;
    public DOTweenAnimation fullresultTween;
    public TemplateList templateList;
    public float initCost = 30;
    public float costCoefficient = 1.9f;
    public float initTimeDuration = 3;
    public float timeCoefficient = 0.9f;
    public float initRevenue = 3;
    public double costUnlock = 100;
    /// <summary>
    /// Per-map positions indexed by prestigeCount / 3, multiplied by 0.01 before being assigned as
    /// world positions.
    /// </summary>
    public Vector2[] vPrestiges;
    public ParticleSystem fxUpgrade;
    public GameObject tutorialHint;
    public GameObject boosterFx;
    [HideInInspector] public SkeletonGraphic skeletonGraphic;
    /// <summary>
    /// Seconds left until the next NewResult; it can go negative between an OnTap or
    /// GetOfflineResult and the next CheckCooldown.
    /// </summary>
    private float coolDownTimer;
    [HideInInspector]public Image resultImage;
    /// <summary>
    /// Output produced but not yet collected. NewResult writes it back to machineStorage.materials,
    /// so a restart restores it in Start.
    /// </summary>
    private double totalResult;
    private bool bCollecting;
    private bool IsFocus = true;
    /// <summary>
    /// Countdown for boost-craft auto collection; CollectResult is started once per second while
    /// boost craft is on.
    /// </summary>
    private float collectTimer = 1;
    TrackingService trackingService;
    /// <summary>
    /// Realtime stamp of the last floating "+N" popup, used to show at most one popup per 0.25
    /// seconds.
    /// </summary>
    private float lastNewResultTime;
    /// <summary>
    /// Seconds between automatic taps from a Booster_4 entry, or -1 when no such booster gives a
    /// positive rate.
    /// </summary>
    private float tapBooster;
    private float tapTimer;


    // Start is called before the first frame update
    void Start()
    {
        // Buy performs the same lazy lookup, because a machine that starts inactive may be bought
        // before this Start has run.
        if (trackingService == null)
        {
            trackingService = ServiceCenter.Instance.GetService<TrackingService>();
            trackingService.AddTracking(ServiceCenter.Instance.playerData.gold, UpdateGold);
        }
        
        // A machine without a "skeleton" child leaves skeletonGraphic null, and every later
        // skeleton call checks for null.
        try
        {
            skeletonGraphic = transform.Find("skeleton").GetComponent<SkeletonGraphic>();
            // Both handlers return the skeleton to the looping idle animation after the one-shot
            // "working" animation on track 1 finishes or is replaced.
            skeletonGraphic.AnimationState.End += AnimationState_End;
            skeletonGraphic.AnimationState.Complete += AnimationState_Complete;
        }
        catch
        {
            Debug.Log("No skeleton found.");
            skeletonGraphic = null;
        }

        resultImage = transform.Find("Result").GetComponent<Image>();
        // The saved pile is loaded into memory and the storage slot is zeroed. NewResult writes
        // the slot again on the next production.
        totalResult = 0;
        totalResult += ServiceCenter.Instance.playerData.machineStorage.materials[materialID-1];
        currentLevel = ServiceCenter.Instance.playerData.machineStorage.level[materialID-1];
        ServiceCenter.Instance.playerData.machineStorage.materials[materialID-1] = 0;

        resultNumberText.text = templateList.ParseToString(totalResult);

        resultImage.gameObject.SetActive(true);

        // Binds the three result tweens by their id, overriding any tweens assigned in the
        // inspector.
        foreach (var tween in resultImage.GetComponents<DOTweenAnimation>())
        {
            if (tween.id == "FullResult")
            {
                fullresultTween = tween;
            }
            else if (tween.id == "NewResult")
            {
                newResultTween = tween;
            }
            else if(tween.id == "CollectResult")
            {
                collectResultTween = tween;
            }
        }
        GetComponent<Button>().onClick.AddListener(() =>
        {
            OnTap();
        });

        resultImage.GetComponent<Button>().onClick.AddListener(() =>
        {
            // Taps on an empty pile are ignored, and bCollecting blocks a second collection while
            // the 0.3 second wait in CollectResult is still running.
            if (totalResult == 0) return;
            if (!bCollecting)
            {
                StartCoroutine(CollectResult());
            }
        });
        upgradeButton.onClick.AddListener(() =>
        {
            ShowUpgrade();
        });
        levelText.text = "Level\n" + currentLevel;

        upgradeButton.gameObject.SetActive(true);
        if (currentLevel > 0)
        {
            // A bought machine starts with a full cooldown rather than a saved partial one.
            coolDownTimer = GetTimeDuration(currentLevel);
            if (ServiceCenter.Instance.playerData.gold.value >= GetUpgradeCost(currentLevel))
            {
                upgradeAvailableImage.gameObject.SetActive(true);
            }
            else
            {
                upgradeAvailableImage.gameObject.SetActive(false);
            }
            buyButton.gameObject.SetActive(false);
            if (machineUnlockSprites != null)
            {
                if (skeletonGraphic != null)
                {
                    // Skin "1" is the fallback until the loop below finds an unlock entry at or
                    // below the current level. The last such entry's sprite and skin win.
                    skeletonGraphic.Skeleton.SetSkin("1");
                }
                for (int i = 0; i < machineUnlockSprites.Length; i++)
                {
                    if (machineUnlockSprites[i].levelUnlock > currentLevel)
                    {
                        break;
                    }
                    var image = transform.GetChild(0).GetComponent<Image>();
                    image.sprite = machineUnlockSprites[i].sprite;
                    image.SetNativeSize();
                    if (skeletonGraphic != null)
                    {
                        skeletonGraphic.Skeleton.SetSkin(machineUnlockSprites[i].skin);
                    }
                }

                if (skeletonGraphic != null)
                {
                    // Resets slots to the setup pose and reapplies the animation state so the new
                    // skin is shown immediately.
                    skeletonGraphic.Skeleton.SetSlotsToSetupPose();
                    skeletonGraphic.AnimationState.Apply(skeletonGraphic.Skeleton);
                }
            }
        }
        else
        {
            buyButton.gameObject.SetActive(true);
            buyMachineButton.SetCost(costUnlock);
            // Deactivating stops Update on an unbought machine, but the rest of Start still runs,
            // so the position and the buy button below are still set.
            gameObject.SetActive(false);
        }

        // Every three prestiges select the next map position; for example, prestigeCount 7 uses
        // vPrestiges[2].
        var prestigeCount = ServiceCenter.Instance.playerData.prestigeCount / 3;
        if (vPrestiges != null && prestigeCount < vPrestiges.Length)
        {
            transform.position = vPrestiges[prestigeCount] * 0.01f;
            buyMachineButton.transform.position = transform.position + new Vector3(0, 1, 0);
        }
        else
        {
            Debug.Log("No Prestige Position.");
        }
        coolDownBar.gameObject.SetActive(false);
        tutorialHint.SetActive(false);
        // Machine 1 never shows the buy button here. A locked machine shows it only while the
        // player can generate orders.
        if (materialID != 1 && !ServiceCenter.Instance.playerData.machineStorage.unlocked[materialID - 1])
        {
            buyMachineButton.gameObject.SetActive(ServiceCenter.Instance.playerData.canGenerateOrder);
        }
    }

    private void AnimationState_Complete(TrackEntry trackEntry)
    {
        // Only track 1, where OnTap plays "working", triggers the return to idle on track 0.
        if (trackEntry.TrackIndex == 1)
        {
            skeletonGraphic.AnimationState.ClearTrack(1);
            skeletonGraphic.AnimationState.SetAnimation(0, "idle", true);
        }
    }
    private void AnimationState_End(TrackEntry trackEntry)
    {
        if (trackEntry.TrackIndex == 1)
        {
            skeletonGraphic.AnimationState.ClearTrack(1);
            skeletonGraphic.AnimationState.SetAnimation(0, "idle", true);
        }
    }

    private bool tempStopIdle = false;
    private bool canTempStopIdle = false;
    // Update is called once per frame
    void Update()
    {
        if (IsFocus && currentLevel > 0)
        {
            // While tempStopIdle is set, the cooldown is frozen until the next tap clears it. The
            // bar below is still refreshed.
            if (!tempStopIdle)
            {
                coolDownTimer -= Time.deltaTime;
                CheckCooldown();
            }
            var coolDownMax = GetTimeDuration(currentLevel);
            coolDownBar.SetBarValue(coolDownMax - coolDownTimer, coolDownMax);
            // Progress is the elapsed fraction of the current duration. For example, duration 2.1
            // with 0.7 seconds left gives (2.1 - 0.7) / 2.1 ≈ 0.67.
            progressImage.fillAmount = Mathf.Clamp01((coolDownMax-coolDownTimer) / coolDownMax);
            
            int tapRate = 0;
            // Only the first Booster_4 entry counts. Its x is taps per second, so x = 4 gives an
            // automatic OnTap every 0.25 seconds.
            for (var i = 0; i < ServiceCenter.Instance.playerData.usingBoosters.Count; i ++)
            {
                var item = ServiceCenter.Instance.playerData.usingBoosters[i];
                if (item.id.StartsWith("Booster_4."))
                {
                    tapRate = item.x;
                    break;
                }
            }
            if (tapRate > 0)
            {
                tapBooster = 1f / tapRate;
            }
            else
            {
                tapBooster = -1;
            }
            if (tapBooster > 0)
            {
                tapTimer -= Time.deltaTime;
                if (tapTimer <= 0)
                {
                    tapTimer = tapBooster;
                    OnTap();
                }
            }
            else
            {
                // Resetting to 0 makes the first automatic tap fire on the first frame after a tap
                // booster becomes active.
                tapTimer = 0;
            }

            // Boost craft starts a collection every second without checking bCollecting.
            if (FactorySceneUI.Instance.IsBoostCraft)
            {
                collectTimer -= Time.deltaTime;
                if (collectTimer <= 0)
                {

                    collectTimer = 1;
                    StartCoroutine(CollectResult());
                }
            }
            // The booster effect is shown while any Booster_1 entry is active; the same entries
            // multiply revenue in GetRevenue.
            bool hasCollectBooster = false;
            for (var i = 0; i < ServiceCenter.Instance.playerData.usingBoosters.Count; i++)
            {
                if (ServiceCenter.Instance.playerData.usingBoosters[i].id.StartsWith("Booster_1."))
                {
                    hasCollectBooster = true;
                    break;
                }
            }
            boosterFx.SetActive(hasCollectBooster);
        }
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        IsFocus = hasFocus;
    }

    private void OnDestroy()
    {
        trackingService.RemoveTracking(ServiceCenter.Instance.playerData.gold, UpdateGold);
    }

    /// <summary>
    /// On expiry the timer restarts at the full duration, and any overshoot below zero is dropped
    /// rather than carried into the next cycle.
    /// </summary>
    private void CheckCooldown()
    {
        if (coolDownTimer <= 0)
        {
            coolDownTimer = GetTimeDuration(currentLevel);
            NewResult();
        }
    }

    private void NewResult()
    {
        // The revenue uses the boosters active at this moment, so a booster that ends mid-cycle no
        // longer counts.
        totalResult += GetRevenue(currentLevel);
        ServiceCenter.Instance.playerData.machineStorage.materials[materialID - 1] = totalResult;
        resultNumberText.text = templateList.ParseToString(totalResult);
        newResultTween.DORestart();
        // Real time is used so the 0.25 second popup throttle is not affected by Time.timeScale.
        if (Time.realtimeSinceStartup - lastNewResultTime > 0.25f)
        {
            var fx = Instantiate(fxNewResult);
            fx.SetActive(true);
            fx.transform.SetParent(transform.parent);
            fx.transform.localScale = Vector3.one;
            fx.transform.position = resultImage.transform.position;
            fx.GetComponent<Text>().text = "+" + templateList.ParseToString(GetRevenue(currentLevel));
            fx.transform.DOMove(resultImage.transform.position + new Vector3(0, 1f), 0.5f);
            Destroy(fx, 0.55f);
            lastNewResultTime = Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// When the machine is tapped, reduce time of cooldown & play animation.
    /// </summary>
    public void OnTap()
    {
        // Taps on an unbought machine do nothing, including automatic taps from the tap booster.
        if (currentLevel == 0) return;
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.machineTapSound);
        // A tap resumes a cooldown that CollectResult froze during the first-machine tutorial.
        tempStopIdle = false;
        if (skeletonGraphic != null)
        {
            skeletonGraphic.AnimationState.SetAnimation(1, "working", false);
        }
        coolDownTimer -= tapReduceDefault;
        // The cast truncates toward zero. For example, 2.7 - 0.5 = 2.2 becomes 2, and 0.3 - 0.5 =
        // -0.2 becomes 0, which lets CheckCooldown produce on the next Update.
        coolDownTimer = (int) coolDownTimer;

        var globalPosOffset = Input.mousePosition - new Vector3(Screen.width, Screen.height, 0) * 0.5f;
        globalPosOffset.z = 0;
        // Each tap spawns a copy of the template particle system at the template's position, and
        // the copy is destroyed after 1.2 seconds.
        var fx = Instantiate(fxTap.gameObject);
        fx.transform.SetParent(transform.parent);
        fx.transform.localScale = Vector3.one;
        fx.transform.position = fxTap.transform.position;
        fx.GetComponent<ParticleSystem>().Play();
        Destroy(fx, 1.2f);

        // tutorial
        if(TutorialCollectMaterialHint.Instance != null && TutorialCollectMaterialHint.Instance.enabled)
        {
            // While the collect-material tutorial is active, taps on machines 1 and 2 send their
            // tutorial step events; other machines send none.
            switch (materialID)
            {
                case 1:
                    ServiceCenter.Instance.AnalyticTracking(Step.TUTORIALTRACKINGEVENTS.Tutorial3_5);
                    break;
                case 2:
                    ServiceCenter.Instance.AnalyticTracking(Step.TUTORIALTRACKINGEVENTS.Tutorial3_6);
                    break;
                default:    break;
            }
        }
    }

    public IEnumerator CollectResult()
    {
        bCollecting = true;
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.collectMaterialSound);
        // Adds the whole pile to the ProduceMaterial achievement numbered like materialID. A
        // machine with an ID outside 1 to 8 updates no achievement.
        for (int i = 0; i < ServiceCenter.Instance.playerData.achievements.Count; i++)
        {
            var item = ServiceCenter.Instance.playerData.achievements[i];
            if (materialID == 1)
            {
                if (item.id == Achievement.AchievementType.ProduceMaterial1.ToString())
                {
                    item.count += totalResult;
                    break;
                }
            }
            else if (materialID == 2)
            {
                if (item.id == Achievement.AchievementType.ProduceMaterial2.ToString())
                {
                    item.count += totalResult;
                    break;
                }
            }
            else if (materialID == 3)
            {
                if (item.id == Achievement.AchievementType.ProduceMaterial3.ToString())
                {
                    item.count += totalResult;
                    break;
                }
            }
            else if (materialID == 4)
            {
                if (item.id == Achievement.AchievementType.ProduceMaterial4.ToString())
                {
                    item.count += totalResult;
                    break;
                }
            }
            else if (materialID == 5)
            {
                if (item.id == Achievement.AchievementType.ProduceMaterial5.ToString())
                {
                    item.count += totalResult;
                    break;
                }
            }
            else if (materialID == 6)
            {
                if (item.id == Achievement.AchievementType.ProduceMaterial6.ToString())
                {
                    item.count += totalResult;
                    break;
                }
            }
            else if (materialID == 7)
            {
                if (item.id == Achievement.AchievementType.ProduceMaterial7.ToString())
                {
                    item.count += totalResult;
                    break;
                }
            }
            else if (materialID == 8)
            {
                if (item.id == Achievement.AchievementType.ProduceMaterial8.ToString())
                {
                    item.count += totalResult;
                    break;
                }
            }
        }
        FactorySceneUI.Instance?.OnAchievementChanged();
        // The pile is moved into the player's material totals and the storage slot is cleared in
        // the same step, so a collected amount is never counted in both places.
        var result = totalResult;
        totalResult = 0;
        ServiceCenter.Instance.playerData.machineStorage.materials[materialID - 1] = totalResult;
        resultNumberText.text = "0";
        ServiceCenter.Instance.playerData.material.materials[materialID - 1] += result;
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.material);
        collectResultTween.DORestart();
        var storageWorldPos = FactorySceneUI.Instance.storageText.transform.position;
        storageWorldPos.z = 0;
        var resultWorldPos = resultImage.transform.position;
        resultWorldPos.z = 0;
        // Signed angle between straight up and the direction from the result to the storage label.
        // Values between -45 and 45 mean the storage lies roughly above the machine.
        var rot = Vector2.SignedAngle(storageWorldPos - resultWorldPos, Vector2.up);
        // One flying icon per whole unit, capped at 10. The loop counter is compared with a
        // double, so a pile of 3.5 gives 4 icons, a pile of 0.4 gives 1, and a pile of 0 gives
        // none.
        var drop = 10.0;
        if (result < drop)
        {
            drop = result;
        }
        for (int i = 0; i < drop; i++)
        {
            var fx = Instantiate(fxCollect);
            fx.SetActive(true);
            fx.transform.SetParent(transform.parent);
            fx.transform.localScale = fxCollect.transform.localScale;
            fx.transform.position = resultWorldPos;
            float jumpPower = UnityEngine.Random.Range(0.75f, 2);
            // Range(0, 10) returns 0 to 9, and five of those values are even, so about half the
            // arcs bend the other way.
            if (UnityEngine.Random.Range(0, 10) % 2 == 0)
            {
                jumpPower *= -1;
            }
            float delay = UnityEngine.Random.Range(0.0f, 0.6f);
            // DOJump bends its arc along the y axis. For a mostly vertical flight, the jump runs
            // on a hidden proxy with x and y swapped, and each update swaps the proxy's position
            // back, so the arc bends sideways instead.
            if (rot < 45 && rot > -45)
            {
                var virtualJump = new GameObject();
                virtualJump.transform.SetParent(transform.parent);
                virtualJump.transform.localScale = fxCollect.transform.localScale;
                virtualJump.transform.position = new Vector2(resultWorldPos.y,resultWorldPos.x);
                virtualJump.transform.DOJump(new Vector3(storageWorldPos.y, storageWorldPos.x), jumpPower, 1, 1f)
                .SetDelay(delay)
                .OnUpdate(() =>
                {
                    fx.transform.position = new Vector3(virtualJump.transform.position.y, virtualJump.transform.position.x, 0);
                }).OnComplete(() =>
                {
                    // Killing tweens on the storage parent first runs the OnKill reset to scale
                    // one before the punch starts or restarts.
                    FactorySceneUI.Instance.storageText.transform.parent.DOKill();
                    if (DOTween.IsTweening("StoragePunch"))
                    {
                        FactorySceneUI.Instance.storageText.transform.parent.DORestart();
                    }
                    else
                    {
                        FactorySceneUI.Instance.storageText.transform.parent.DOPunchScale(new Vector3(0.5f, 0.5f, 0), 0.3f, 2, 1).OnKill(() =>
                        {
                            FactorySceneUI.Instance.storageText.transform.parent.localScale = Vector3.one;
                        }).SetId("StoragePunch");
                    }
                });
                // The proxy and the icon live slightly longer than the delayed one-second jump, so
                // the OnComplete punch runs before they are destroyed.
                Destroy(virtualJump,1.05f + delay);
            }
            else
            {
                fx.transform.DOJump(storageWorldPos, jumpPower, 1, 1f)
                .SetDelay(delay)
                .OnComplete(() =>
                {
                    // Reuses the running StoragePunch tween when there is one, so many arriving
                    // icons do not stack scale punches. The OnKill resets the scale to one.
                    if (DOTween.IsTweening("StoragePunch"))
                    {
                        FactorySceneUI.Instance.storageText.transform.parent.DORestart();
                    }
                    else
                    {
                        FactorySceneUI.Instance.storageText.transform.parent.DOPunchScale(new Vector3(0.5f, 0.5f, 0), 0.3f, 2, 1).OnKill(() =>
                        {
                            FactorySceneUI.Instance.storageText.transform.parent.localScale = Vector3.one;
                        }).SetId("StoragePunch");
                    }
                });
            }
            Destroy(fx, 1.05f + delay);
        }
        // The storage sound is timed to play about when the first delayed jumps arrive.
        DOTween.Sequence().AppendInterval(0.8f).AppendCallback(()=> {
            SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.storageSound);
        });
        // The 0.3 second wait keeps bCollecting set, which briefly blocks manual re-collection.
        yield return new WaitForSeconds(0.3f);
        bCollecting = false;

        // Only the first collection after buying machine 1 freezes its cooldown. The next tap
        // clears tempStopIdle again.
        if(materialID == 1 && canTempStopIdle)
        {
            tempStopIdle = true;
            canTempStopIdle = false;
        }
    }

    /// <summary>
    /// Raises the level by one when the player has enough gold. Sprite, skin and position refresh
    /// are left to LateUpgrade, and nothing happens on too little gold.
    /// </summary>
    public void Upgrade()
    {
        var cost = GetUpgradeCost(currentLevel);
        if (ServiceCenter.Instance.playerData.gold.value >= cost)
        {
            ServiceCenter.Instance.playerData.gold.value -= cost;
            currentLevel += 1;
            levelText.text = "Level\n" + currentLevel;
            ServiceCenter.Instance.playerData.machineStorage.level[materialID - 1] = currentLevel;
            trackingService.UpdateObject(ServiceCenter.Instance.playerData.gold);

            SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.upgradeMachineSound);
            // House value is updated here, but the level-up popup check runs later in LateUpgrade.
            ServiceCenter.Instance.AddHouseValueFromMachine(materialID, currentLevel);
            // Counts one upgrade on the UpgradeMachine achievement numbered like materialID.
            for (int i = 0; i < ServiceCenter.Instance.playerData.achievements.Count; i++)
            {
                var item = ServiceCenter.Instance.playerData.achievements[i];
                if (materialID == 1)
                {
                    if (item.id == Achievement.AchievementType.UpgradeMachine1.ToString())
                    {
                        item.count += 1;
                        break;
                    }
                }
                else if (materialID == 2)
                {
                    if (item.id == Achievement.AchievementType.UpgradeMachine2.ToString())
                    {
                        item.count += 1;
                        break;
                    }
                }
                else if (materialID == 3)
                {
                    if (item.id == Achievement.AchievementType.UpgradeMachine3.ToString())
                    {
                        item.count += 1;
                        break;
                    }
                }
                else if (materialID == 4)
                {
                    if (item.id == Achievement.AchievementType.UpgradeMachine4.ToString())
                    {
                        item.count += 1;
                        break;
                    }
                }
                else if (materialID == 5)
                {
                    if (item.id == Achievement.AchievementType.UpgradeMachine5.ToString())
                    {
                        item.count += 1;
                        break;
                    }
                } 
                else if (materialID == 6)
                {
                    if (item.id == Achievement.AchievementType.UpgradeMachine6.ToString())
                    {
                        item.count += 1;
                        break;
                    }
                } 
                else if (materialID == 7)
                {
                    if (item.id == Achievement.AchievementType.UpgradeMachine7.ToString())
                    {
                        item.count += 1;
                        break;
                    }
                } 
               else if (materialID == 8)
                {
                    if (item.id == Achievement.AchievementType.UpgradeMachine8.ToString())
                    {
                        item.count += 1;
                        break;
                    }
                }
            }
            FactorySceneUI.Instance?.OnAchievementChanged();
            // Sends analytics only at levels 50, 100, 150 and 200. For example, machineName
            // "Mill-A 2" at level 50 with prestigeCount 4 gives "MillA2_Lv50_Map2".
            if (currentLevel == 50 || currentLevel == 100 || currentLevel == 150 || currentLevel == 200)
            {
                var trackingID = machineName.Replace("-", "").Replace(" ", "") + "_Lv" + currentLevel + "_Map" + (ServiceCenter.Instance.playerData.prestigeCount / 3 + 1);
                ServiceCenter.Instance.AnalyticTracking(trackingID);
            }
        }

    }

    /// <summary>
    /// Unlocks a level-0 machine for costUnlock gold, bringing it to level 1. Every step runs only
    /// when the player can afford it.
    /// </summary>
    public void Buy()
    {
        var cost = costUnlock;
        if (ServiceCenter.Instance.playerData.gold.value >= cost)
        {
            ServiceCenter.Instance.playerData.gold.value -= cost;
            if(trackingService == null)
            {
                trackingService = ServiceCenter.Instance.GetService<TrackingService>();
                trackingService.AddTracking(ServiceCenter.Instance.playerData.gold, UpdateGold);
            }
            trackingService.UpdateObject(ServiceCenter.Instance.playerData.gold);
            currentLevel += 1;
            ServiceCenter.Instance.playerData.machineStorage.level[materialID-1] = currentLevel;
            levelText.text = "Level\n" + currentLevel;
            SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.actionSound);
            canBuy = false;
            buyButton.gameObject.SetActive(false);
            // Activates the object that Start deactivated, so Update and Start begin running for
            // the bought machine.
            gameObject.SetActive(true);
            ServiceCenter.Instance.playerData.machineStorage.unlocked[materialID - 1] = true;
            if (machineUnlockSprites != null)
            {
                if (skeletonGraphic != null)
                {
                    skeletonGraphic.Skeleton.SetSkin("1");
                }
                for (int i = 0; i < machineUnlockSprites.Length; i++)
                {
                    if (machineUnlockSprites[i].levelUnlock > currentLevel)
                    {
                        break;
                    }
                    var image = transform.GetChild(0).GetComponent<Image>();
                    image.sprite = machineUnlockSprites[i].sprite;
                    image.SetNativeSize();
                    if (skeletonGraphic != null)
                    {
                        skeletonGraphic.Skeleton.SetSkin(machineUnlockSprites[i].skin);
                    }
                }

                if (skeletonGraphic != null)
                {
                    skeletonGraphic.Skeleton.SetSlotsToSetupPose();
                    skeletonGraphic.AnimationState.Apply(skeletonGraphic.Skeleton);
                }
            }
            ServiceCenter.Instance.AddHouseValueFromMachine(materialID, currentLevel);
            trackingService.UpdateObject(ServiceCenter.Instance.playerData.houseValue);
            if (ServiceCenter.Instance.IsLevelUp())
            {
                FactorySceneUI.Instance.levelUpPopup.ShowPopup(ServiceCenter.Instance.playerData.houseValue.level);
            }
           
            
            var prestigeCount = ServiceCenter.Instance.playerData.prestigeCount / 3;
            if (vPrestiges != null && prestigeCount < vPrestiges.Length)
            {
                transform.position = vPrestiges[prestigeCount] * 0.01f;
                buyMachineButton.transform.position = transform.position + new Vector3(0, 1, 0);
            }
            else
            {
                Debug.Log("No Prestige Position.");
            }
           
            
            // The upgrade particles play after 0.2 seconds, and the new-material popup opens 1
            // second after that.
            DOTween.Sequence().AppendInterval(0.2f).AppendCallback(() =>
            {
                fxUpgrade.Play();
            }).AppendInterval(1f).AppendCallback(() =>
            {
                FactorySceneUI.Instance.ShowNewMaterialUnlockPopup(materialID);
            });
           
            for (int i = 0; i < ServiceCenter.Instance.playerData.achievements.Count; i++)
            {
                var item = ServiceCenter.Instance.playerData.achievements[i];
                if (item.id == Achievement.AchievementType.BuyMachine.ToString())
                {
                    item.count += 1;
                    break;
                }
            }
            FactorySceneUI.Instance?.OnAchievementChanged();
            // Arms the tutorial freeze that CollectResult applies after the first collection from
            // machine 1.
            if (materialID == 1)
            {
                canTempStopIdle = true;
            }

            var trackingID = machineName.Replace("-","").Replace(" ", "")
                + "_Map" + (ServiceCenter.Instance.playerData.prestigeCount / 3 + 1)
                + "_Unlocked";
            ServiceCenter.Instance.AnalyticTracking(trackingID);
        }
    }

    private void ShowUpgrade()
    {
        // Records the level when the popup opens, so LateUpgrade can tell whether any upgrade
        // happened meanwhile.
        prevLevelUpgrade = currentLevel;
        FactorySceneUI.Instance.ShowUpgradeMachinePopup(this, true);
    }

    private int prevLevelUpgrade;
    public void ShowBuy()
    {
        FactorySceneUI.Instance.ShowNewMachinePopup(this);
    }

    /// <summary>
    /// Finishes a round of upgrades: it plays the upgrade effect only if the level changed since
    /// ShowUpgrade. After 0.333 seconds it reapplies sprite and skin for the new level, checks for
    /// a house-value level-up and repositions the machine.
    /// </summary>
    public IEnumerator LateUpgrade()
    {
        if (currentLevel != prevLevelUpgrade)
        {
            fxUpgrade.Play();
        }
        yield return new WaitForSeconds(0.333f);
        if (machineUnlockSprites != null)
        {
            if (skeletonGraphic != null)
            {
                skeletonGraphic.Skeleton.SetSkin("1");
            }
            for (int i = 0; i < machineUnlockSprites.Length; i++)
            {
                if (machineUnlockSprites[i].levelUnlock > currentLevel)
                {
                    break;
                }
                var image = transform.GetChild(0).GetComponent<Image>();
                image.sprite = machineUnlockSprites[i].sprite;
                image.SetNativeSize();
                if (skeletonGraphic != null)
                {
                    skeletonGraphic.Skeleton.SetSkin(machineUnlockSprites[i].skin);
                }
            }

            if (skeletonGraphic != null)
            {
                skeletonGraphic.Skeleton.SetSlotsToSetupPose();
                skeletonGraphic.AnimationState.Apply(skeletonGraphic.Skeleton);
            }
        }
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.houseValue);
        if (ServiceCenter.Instance.IsLevelUp())
        {
            FactorySceneUI.Instance.levelUpPopup.ShowPopup(ServiceCenter.Instance.playerData.houseValue.level);
        }
        var prestigeCount = ServiceCenter.Instance.playerData.prestigeCount / 3;
        if (vPrestiges != null && prestigeCount < vPrestiges.Length)
        {
            transform.position = vPrestiges[prestigeCount] * 0.01f;
            buyMachineButton.transform.position = transform.position + new Vector3(0, 1, 0);
        }
        else
        {
            Debug.Log("No Prestige Position.");
        }
    }

    /// <summary>
    /// Gold-change callback registered in Start or Buy. It shows the upgrade marker whenever
    /// current gold covers the next upgrade.
    /// </summary>
    private void UpdateGold()
    {
        if (ServiceCenter.Instance.playerData.gold.value >= GetUpgradeCost(currentLevel))
        {
            upgradeAvailableImage.gameObject.SetActive(true);
        }
        else
        {
            upgradeAvailableImage.gameObject.SetActive(false);
        }
    }

    public void AddOfflineTime(float time)
    {
        ServiceCenter.Instance.playerData.material.materials[materialID - 1] += GetOfflineResult(time);
    }

    /// <summary>
    /// Pays only for whole cycles at 20% of the live revenue, plus the factory-upgrade-2 bonus on
    /// top. For example, duration 2, time 7 and revenue 10 give 3 cycles, so 10 × 3 × 0.2 = 6, and
    /// a bonus of 0.5 makes 9.
    /// </summary>
    public double GetOfflineResult(float time)
    {
        if (currentLevel > 0)
        {
            var timerDuration = GetTimeDuration(currentLevel);
            int cycles = (int)(time / timerDuration);
            float extra = time - cycles * timerDuration;
            if (extra > 0)
            {
                // The leftover seconds are taken off the live cooldown, so each call has this side
                // effect. Calling it twice for the same time subtracts the leftover twice.
                coolDownTimer -= extra;
            }
            var totalAmount = GetRevenue(currentLevel) * cycles * 0.2;
            return totalAmount + totalAmount * ServiceCenter.Instance.GetCurrentFactoryUpgrade2Value();
        }
        return 0;
    }

    /// <summary>
    /// Returns the first unlock level above the current level, or the current level itself when no
    /// higher tier exists.
    /// </summary>
    public int GetNextSpriteLevel()
    {
        int nextLevel = currentLevel;
        for (int i = 0; i < machineUnlockSprites.Length; i++)
        {
            var level = machineUnlockSprites[i].levelUnlock;
            if (currentLevel < level)
            {
                nextLevel = level;
                break;
            }
        }
        return nextLevel;
    }

    /// <summary>
    /// Returns the highest unlock level reached, or 1 when no tier is reached yet.
    /// </summary>
    public int GetPrevSpriteLevel()
    {
        int prevLevel = 1;
        for (int i = 0; i < machineUnlockSprites.Length; i++)
        {
            var level = machineUnlockSprites[i].levelUnlock;
            if (currentLevel < level)
            {
                break;
            }
            prevLevel = level;
        }
        return prevLevel;
    }

    #region For UI

    public double GetCurrentUpgradeCost()
    {
        return GetUpgradeCost(currentLevel);
    }

    public float GetCurrentDuration()
    {
        return GetTimeDuration(currentLevel);
    }

    /// <summary>
    /// Treats an unbought machine as level 1, so previews show the stats it will have after
    /// purchase.
    /// </summary>
    public float GetCurrentDurationClamp1()
    {
        if (currentLevel == 0)
        {
            return GetTimeDuration(1);
        }
        return GetTimeDuration(currentLevel);
    }

    public float GetNextDuration()
    {
        return GetTimeDuration(currentLevel + 1);
    }

    public double GetCurrentRevenue()
    {
        return GetRevenue(currentLevel);
    }

    public double GetCurrentRevenueNonBoosterClamp1()
    {
        if (currentLevel == 0)
        {
            return GetRevenueNonBooster(1);
        }
        return GetRevenueNonBooster(currentLevel);
    }

    public double GetCurrentRevenueNonBooster()
    {
        return GetRevenueNonBooster(currentLevel);
    }

    public double GetCurrentRevenueClamp1()
    {
        if (currentLevel == 0)
        {
            return GetRevenue(1);
        }
        return GetRevenue(currentLevel);
    }

    public double GetNextRevenue()
    {
        return GetRevenue(currentLevel + 1);
    }

    public double GetNextRevenueNonBooster()
    {
        return GetRevenueNonBooster(currentLevel + 1);
    }
    #endregion

    #region Inside logic

    /// <summary>
    /// Cost grows geometrically and is then reduced by the factory-upgrade-1 fraction. With the
    /// defaults, level 3 costs 30 × 1.9² = 108.3, and a 0.1 reduction brings it to 97.47.
    /// </summary>
    private double GetUpgradeCost(int level)
    {
        ///factory upgrade 1
        float factoryUpgradeValue = ServiceCenter.Instance.GetCurrentFactoryUpgrade1Value();
        double cost = initCost * System.Math.Pow(costCoefficient, level - 1);
        return cost - cost * factoryUpgradeValue;
    }

    /// <summary>
    /// Revenue is linear in level, scaled by tier, factory and booster factors. For example,
    /// initRevenue 3, level 4, revFactor 2, factory factor 1.5 and two Booster_1 entries with x = 2
    /// and 3 give 3 × 4 × 2 × 1.5 × 5 = 180.
    /// </summary>
    private double GetRevenue(int level)
    {
        double revFactor = 1;
        if (machineUnlockSprites != null)
        {
            for (int i = 0; i < machineUnlockSprites.Length; i++)
            {
                if (machineUnlockSprites[i].levelUnlock > level)
                {
                    break;
                }
                revFactor = machineUnlockSprites[i].revFactor;
            }
        }
        ///factory upgrade 3
        float factoryMachineFactor = 1;
        // Only the first factoryUpgrade3Level entries count. The last entry matching this
        // materialID wins, so factors further down the list override earlier ones for the same
        // machine.
        for (int i = 0; i < ServiceCenter.Instance.playerData.factoryUpgrade3Level.value; i++)
        {
            if (i < FactorySceneUI.Instance.upgradeFactoryToMachine.factoryMachineFactors.Count)
            {
                var factor = FactorySceneUI.Instance.upgradeFactoryToMachine.factoryMachineFactors[i];
                if (factor.machineID == materialID)
                {
                    factoryMachineFactor = factor.factor;
                }
            }
        }
        ///booster collect speed
        int boostValue = 0;
        // Unlike the tap booster, all active Booster_1 entries are summed. A sum of 0 is treated
        // as 1 so revenue is not zeroed.
        for (var i = 0; i < ServiceCenter.Instance.playerData.usingBoosters.Count; i++)
        {
            var item = ServiceCenter.Instance.playerData.usingBoosters[i];
            if (item.id.StartsWith("Booster_1."))
            {
                boostValue += item.x;
            }
        }
        if (boostValue == 0)
        {
            boostValue = 1;
        }
        return initRevenue * level * revFactor * factoryMachineFactor * boostValue;
    }

    /// <summary>
    /// Same formula as GetRevenue without the booster multiplier, used for the machine's base
    /// figures.
    /// </summary>
    public double GetRevenueNonBooster(int level)
    {
        double revFactor = 1;
        if (machineUnlockSprites != null)
        {
            for (int i = 0; i < machineUnlockSprites.Length; i++)
            {
                if (machineUnlockSprites[i].levelUnlock > level)
                {
                    break;
                }
                revFactor = machineUnlockSprites[i].revFactor;
            }
        }
        ///factory upgrade 3
        float factoryMachineFactor = 1;
        for (int i = 0; i < ServiceCenter.Instance.playerData.factoryUpgrade3Level.value; i++)
        {
            if (i < FactorySceneUI.Instance.upgradeFactoryToMachine.factoryMachineFactors.Count)
            {
                var factor = FactorySceneUI.Instance.upgradeFactoryToMachine.factoryMachineFactors[i];
                if (factor.machineID == materialID)
                {
                    factoryMachineFactor = factor.factor;
                }
            }
        }
        return initRevenue * level * revFactor * factoryMachineFactor;
    }

    /// <summary>
    /// Duration shrinks linearly and never drops below one second. With the defaults, level 1 gives
    /// 2.1, level 2 gives 1.2 and level 3 would give 0.3, so it is raised to 1.
    /// </summary>
    private float GetTimeDuration(int level)
    {
        float result = initTimeDuration - timeCoefficient * level;
        if (result < 1) result = 1;
        return result;
    }

    #endregion

    /// <summary>
    /// Returns the skin of the highest tier reached, or "1" when none is reached or no tiers are
    /// set.
    /// </summary>
    public string GetSkinName()
    {
        string skinName = "1";
        if (machineUnlockSprites != null)
        {
            for (int i = 0; i < machineUnlockSprites.Length; i++)
            {
                if (machineUnlockSprites[i].levelUnlock > currentLevel)
                {
                    break;
                }
                skinName = machineUnlockSprites[i].skin;
            }
        }
        return skinName;
    }
    private int tutorialCollectTapCount;
    /// <summary>
    /// Marks the tutorial check as passed once the uncollected pile reaches value. Each call counts
    /// as a tap, and only the first three send their tutorial step events.
    /// </summary>
    public void TutorialCheckCollectValue(double value)
    {
        if (totalResult >= value)
        {
            if(TutorialManager.Instance)
            {
                TutorialManager.Instance.IsUntilCheckPass = true;
            }
        }
        this.tutorialCollectTapCount++;
        switch(this.tutorialCollectTapCount)
        {
            case 1:
                ServiceCenter.Instance.AnalyticTracking(Step.TUTORIALTRACKINGEVENTS.Tutorial1_8);
                break;
            case 2:
                ServiceCenter.Instance.AnalyticTracking(Step.TUTORIALTRACKINGEVENTS.Tutorial1_9);
                break;
            case 3:
                ServiceCenter.Instance.AnalyticTracking(Step.TUTORIALTRACKINGEVENTS.Tutorial1_10);
                break;
            default:    break;
        }

    }

    /// <summary>
    /// Shows the hint for one second. The hint is also hidden if the sequence is killed early, so
    /// it is not left visible.
    /// </summary>
    public void TutorialShowCollectHint() 
    {
        tutorialHint.SetActive(true);

        DOTween.Sequence().AppendInterval(1f).AppendCallback(() => { 
                        
            tutorialHint.SetActive(false);
    
        }).OnKill(()=>{ 
            
            tutorialHint.SetActive(false);
        });
    }
}
