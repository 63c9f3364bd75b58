/*
 * Runs a single popup that lets the player buy and level up four factory upgrades with gold kept
 * in ServiceCenter.Instance.playerData. Start subscribes UpdateGold to gold changes through
 * TrackingService, draws the popup once and then hides it, so each tracked gold change redraws
 * every button, price, value label and picture. Each slot shows a flat-price buy button at level 0
 * and an exponentially priced upgrade button after that. Upgrade1-4 and Buy1-4 take gold, raise
 * the matching level and tell the tracking service about gold, level and houseValue. The Upgrade
 * methods also add to an achievement counter and send analytics once the level reaches maxLevel.
 */
using System;
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A scene singleton. Awake keeps the first instance, and Start must run before OnDestroy or
/// ClosePopup, because both use the references that Start caches.
/// </summary>
public class UpgradeFactoryPopup : MonoBehaviour
{
    /// <summary>
    /// Price labels for the four upgrade buttons. Each shows the exponential price, or "MAX LEVEL"
    /// once the slot's level reaches maxLevel.
    /// </summary>
    public Text cost1Text;
    public Text cost2Text;
    public Text cost3Text;
    public Text cost4Text;

    public Button upgrade1Button;
    public Button upgrade2Button;
    public Button upgrade3Button;
    public Button upgrade4Button;

    /// <summary>
    /// Slot pictures. Each one is set from FactoryManager.Instance.factoryUpgrades at the slot
    /// number minus one and resized to its sprite.
    /// </summary>
    public Image upgrade1Image;
    public Image upgrade2Image;
    public Image upgrade3Image;
    public Image upgrade4Image;

    /// <summary>
    /// Title labels. UpdateGold writes only upgrade3TitleText, naming the machine for the current
    /// level.
    /// </summary>
    public Text upgrade1TitleText;
    public Text upgrade2TitleText;
    public Text upgrade3TitleText;
    public Text upgrade4TitleText;

    public Text upgrade1ValueText;
    public Text upgrade2ValueText;
    public Text upgrade3ValueText;
    public Text upgrade4ValueText;

    /// <summary>
    /// Price labels for the level-0 buy buttons. They show buy1Cost..buy4Cost as formatted by
    /// templateList.ParseToString.
    /// </summary>
    public Text cost1BuyText;
    public Text cost2BuyText;
    public Text cost3BuyText;
    public Text cost4BuyText;

    /// <summary>
    /// Shown instead of the matching upgrade button while that slot's level is 0.
    /// </summary>
    public Button buyUpgrade1Button;
    public Button buyUpgrade2Button;
    public Button buyUpgrade3Button;
    public Button buyUpgrade4Button;

    public Text buyUpgrade1ValueText;
    public Text buyUpgrade2ValueText;
    public Text buyUpgrade3ValueText;
    public Text buyUpgrade4ValueText;

    /// <summary>
    /// The popup's first child, cached in Start. ClosePopup slides it before hiding the popup.
    /// </summary>
    private RectTransform firstChild;
    /// <summary>
    /// Fetched in Start and used to register UpdateGold, to report changed player data and to
    /// unregister in OnDestroy.
    /// </summary>
    private TrackingService trackingService;

    /// <summary>
    /// Upgrade price is initCost * costCoefficient^(level - 1). For example, initCost1 = 100 and
    /// costCoefficient1 = 1.5 at level 3 cost 100 * 1.5^2 = 225. With the default 1 and 1, every
    /// level costs 1.
    /// </summary>
    public float initCost1 = 1;
    public float costCoefficient1 = 1;
    public float initCost2 = 1;
    public float costCoefficient2 = 1;
    public float initCost3 = 1;
    public float costCoefficient3 = 1;
    public float initCost4 = 1;
    public float costCoefficient4 = 1;

    private static UpgradeFactoryPopup _instance = null;

    /// <summary>
    /// Flat prices for the first purchase of each slot. They are charged by Buy1-4 and compared
    /// with gold while the level is 0.
    /// </summary>
    public double buy1Cost = 100;
    public double buy2Cost = 100;
    public double buy3Cost = 100;
    public double buy4Cost = 100;

    /// <summary>
    /// At or above this level the upgrade button is disabled and shows "MAX LEVEL", and the Upgrade
    /// methods send their analytics event.
    /// </summary>
    public double maxLevel = 20;

    public static UpgradeFactoryPopup Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the return also keeps a duplicate from
    /// overwriting _instance in the meantime.
    /// </summary>
    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
            return;
        }

        _instance = this;
    }
    // Start is called before the first frame update
    void Start()
    {
        // Requires the popup to have at least one child, since GetChild(0) throws otherwise.
        firstChild = (RectTransform)transform.GetChild(0);

        trackingService = ServiceCenter.Instance.GetService<TrackingService>();
        // Registers UpdateGold against the gold object. OnDestroy unregisters it with the same
        // object and method.
        trackingService.AddTracking(ServiceCenter.Instance.playerData.gold, UpdateGold);
        // Draws the popup once so its labels and the upgrade arrow are right before it is first
        // shown.
        UpdateGold();

        // Start runs only on an active object, so the popup must begin active to cache its
        // references. It then hides itself straight away.
        gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnDestroy()
    {
        // A copy destroyed in Awake never ran Start; it leaves the kept popup's Instance and
        // tracking alone.
        if (_instance != this)
        {
            return;
        }
        // Clears the singleton and unregisters the gold callback registered in Start, so gold
        // updates no longer reach this popup.
        _instance = null;
        trackingService.RemoveTracking(ServiceCenter.Instance.playerData.gold, UpdateGold);
    }

    public bool IsShowing()
    {
        // Uses activeInHierarchy, so this is also false when the popup is active but a parent is
        // inactive.
        return gameObject.activeInHierarchy;
    }

    public void Upgrade1()
    {
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);

        // Priced from the level before the increment, with the same formula UpdateGold shows.
        // Affordability is decided by UpdateGold, which makes upgrade1Button interactable only
        // when this cost fits in gold and the level is below maxLevel.
        double cost = initCost1 * Math.Pow(costCoefficient1, ServiceCenter.Instance.playerData.factoryUpgrade1Level.value - 1);
        ServiceCenter.Instance.playerData.gold.value -= cost;
        // Gold and level both change before either UpdateObject call, so any refresh those calls
        // trigger sees both values already updated.
        ServiceCenter.Instance.playerData.factoryUpgrade1Level.value++;
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.gold);
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.factoryUpgrade1Level);
        // factoryUpgrades is indexed by slot number minus one, here 0 for slot 1.
        upgrade1Image.sprite = FactoryManager.Instance.factoryUpgrades[0].GetCurrentSprite();
        upgrade1Image.SetNativeSize();

        // Passes the slot number (1) and the level just reached. houseValue is reported afterwards
        // so its watchers see the result.
        ServiceCenter.Instance.AddHouseValueFromGarden(1, ServiceCenter.Instance.playerData.factoryUpgrade1Level.value);
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.houseValue);

        //update achievement
        for (int i = 0; i < ServiceCenter.Instance.playerData.achievements.Count; i++)
        {
            // Counts this upgrade on the first achievement whose id equals the enum name. If none
            // matches, nothing is counted.
            AchievementData aData = ServiceCenter.Instance.playerData.achievements[i];
            if (aData.id == Achievement.AchievementType.UpgradeGarden1.ToString())
            {
                aData.count += 1;
                break;
            }
        }

        // The null-conditional skips the achievement refresh when there is no FactorySceneUI
        // instance.
        FactorySceneUI.Instance?.OnAchievementChanged();
        // Checked after the increment, so the purchase that brings the level to maxLevel is the
        // one that reports, for example 19 to 20 with the default.
        if (ServiceCenter.Instance.playerData.factoryUpgrade1Level.value >= maxLevel)
        {
            // The three checks compare prestigeCount / 3 with different values, so at most one
            // event is sent. When none matches, nothing is sent.
            if (ServiceCenter.Instance.playerData.prestigeCount / 3 == 0) //First Map
            {
                ServiceCenter.Instance.AnalyticTracking(ServiceCenter
                    .TRACKINGEVENTS.UpgradeCost_Max_Map1);
            }

            if (ServiceCenter.Instance.playerData.prestigeCount / 3 == 1) //Second Map
            {
                ServiceCenter.Instance.AnalyticTracking(ServiceCenter
                    .TRACKINGEVENTS.UpgradeCost_Max_Map2);
            }

            if (ServiceCenter.Instance.playerData.prestigeCount / 3 == 2) //Third Map
            {
                ServiceCenter.Instance.AnalyticTracking(ServiceCenter
                    .TRACKINGEVENTS.UpgradeCost_Max_Map3);
            }
        }
    }

    public void Upgrade2()
    {
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);

        // Same steps as Upgrade1 for slot 2, with its own cost fields, factoryUpgrades[1],
        // achievement type UpgradeGarden2 and OfflineEarning events.
        double cost = initCost2 * Math.Pow(costCoefficient2, ServiceCenter.Instance.playerData.factoryUpgrade2Level.value - 1);
        ServiceCenter.Instance.playerData.gold.value -= cost;
        ServiceCenter.Instance.playerData.factoryUpgrade2Level.value++;
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.gold);
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.factoryUpgrade2Level);
        upgrade2Image.sprite = FactoryManager.Instance.factoryUpgrades[1].GetCurrentSprite();
        upgrade2Image.SetNativeSize();

        ServiceCenter.Instance.AddHouseValueFromGarden(2, ServiceCenter.Instance.playerData.factoryUpgrade2Level.value);
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.houseValue);

        //update achievement
        for (int i = 0; i < ServiceCenter.Instance.playerData.achievements.Count; i++)
        {
            AchievementData aData = ServiceCenter.Instance.playerData.achievements[i];
            if (aData.id == Achievement.AchievementType.UpgradeGarden2.ToString())
            {
                aData.count += 1;
                break;
            }
        }

        FactorySceneUI.Instance?.OnAchievementChanged();

        if (ServiceCenter.Instance.playerData.factoryUpgrade2Level.value >= maxLevel)
        {
            if (ServiceCenter.Instance.playerData.prestigeCount / 3 == 0) //First Map
            {
                ServiceCenter.Instance.AnalyticTracking(ServiceCenter
                    .TRACKINGEVENTS.OfflineEarning_Max_Map1);
            }

            if (ServiceCenter.Instance.playerData.prestigeCount / 3 == 1) //Second Map
            {
                ServiceCenter.Instance.AnalyticTracking(ServiceCenter
                    .TRACKINGEVENTS.OfflineEarning_Max_Map2);
            }

            if (ServiceCenter.Instance.playerData.prestigeCount / 3 == 2) //Third Map
            {
                ServiceCenter.Instance.AnalyticTracking(ServiceCenter
                    .TRACKINGEVENTS.OfflineEarning_Max_Map3);
            }
        }
    }

    public void Upgrade3()
    {
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);

        // Same steps as Upgrade1 for slot 3, with factoryUpgrades[2], achievement type
        // UpgradeGarden3 and WoodOutput events.
        double cost = initCost3 * Math.Pow(costCoefficient3, ServiceCenter.Instance.playerData.factoryUpgrade3Level.value - 1);
        ServiceCenter.Instance.playerData.gold.value -= cost;
        ServiceCenter.Instance.playerData.factoryUpgrade3Level.value++;
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.gold);
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.factoryUpgrade3Level);
        upgrade3Image.sprite = FactoryManager.Instance.factoryUpgrades[2].GetCurrentSprite();
        upgrade3Image.SetNativeSize();

        ServiceCenter.Instance.AddHouseValueFromGarden(3, ServiceCenter.Instance.playerData.factoryUpgrade3Level.value);
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.houseValue);

        //update achievement
        for (int i = 0; i < ServiceCenter.Instance.playerData.achievements.Count; i++)
        {
            AchievementData aData = ServiceCenter.Instance.playerData.achievements[i];
            if (aData.id == Achievement.AchievementType.UpgradeGarden3.ToString())
            {
                aData.count += 1;
                break;
            }
        }

        FactorySceneUI.Instance?.OnAchievementChanged();

        if (ServiceCenter.Instance.playerData.factoryUpgrade3Level.value >= maxLevel)
        {
            if (ServiceCenter.Instance.playerData.prestigeCount / 3 == 0) //First Map
            {
                ServiceCenter.Instance.AnalyticTracking(ServiceCenter
                    .TRACKINGEVENTS.WoodOutput_Max_Map1);
            }

            if (ServiceCenter.Instance.playerData.prestigeCount / 3 == 1) //Second Map
            {
                ServiceCenter.Instance.AnalyticTracking(ServiceCenter
                    .TRACKINGEVENTS.WoodOutput_Max_Map2);
            }

            if (ServiceCenter.Instance.playerData.prestigeCount / 3 == 2) //Third Map
            {
                ServiceCenter.Instance.AnalyticTracking(ServiceCenter
                    .TRACKINGEVENTS.WoodOutput_Max_Map3);
            }
        }
    }

    public void Upgrade4()
    {
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);

        // Same steps as Upgrade1 for slot 4, with factoryUpgrades[3], achievement type
        // UpgradeGarden4 and OrderValue events.
        double cost = initCost4 * Math.Pow(costCoefficient4, ServiceCenter.Instance.playerData.factoryUpgrade4Level.value - 1);
        ServiceCenter.Instance.playerData.gold.value -= cost;
        ServiceCenter.Instance.playerData.factoryUpgrade4Level.value++;
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.gold);
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.factoryUpgrade4Level);
        upgrade4Image.sprite = FactoryManager.Instance.factoryUpgrades[3].GetCurrentSprite();
        upgrade4Image.SetNativeSize();

        ServiceCenter.Instance.AddHouseValueFromGarden(4, ServiceCenter.Instance.playerData.factoryUpgrade4Level.value);
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.houseValue);

        //update achievement
        for (int i = 0; i < ServiceCenter.Instance.playerData.achievements.Count; i++)
        {
            AchievementData aData = ServiceCenter.Instance.playerData.achievements[i];
            if (aData.id == Achievement.AchievementType.UpgradeGarden4.ToString())
            {
                aData.count += 1;
                break;
            }
        }

        FactorySceneUI.Instance?.OnAchievementChanged();

        if (ServiceCenter.Instance.playerData.factoryUpgrade4Level.value >= maxLevel)
        {
            if (ServiceCenter.Instance.playerData.prestigeCount / 3 == 0) //First Map
            {
                ServiceCenter.Instance.AnalyticTracking(ServiceCenter
                    .TRACKINGEVENTS.OrderValue_Max_Map1);
            }

            if (ServiceCenter.Instance.playerData.prestigeCount / 3 == 1) //Second Map
            {
                ServiceCenter.Instance.AnalyticTracking(ServiceCenter
                    .TRACKINGEVENTS.OrderValue_Max_Map2);
            }

            if (ServiceCenter.Instance.playerData.prestigeCount / 3 == 2) //Third Map
            {
                ServiceCenter.Instance.AnalyticTracking(ServiceCenter
                    .TRACKINGEVENTS.OrderValue_Max_Map3);
            }
        }
    }

    /// <summary>
    /// First purchase of slot 1 at the flat buy1Cost. Unlike Upgrade1, it counts no achievement and
    /// sends no analytics.
    /// </summary>
    public void Buy1()
    {
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);

        // UpdateGold enables buyUpgrade1Button only at level 0 when buy1Cost fits in gold, so this
        // normally takes the level from 0 to 1.
        ServiceCenter.Instance.playerData.gold.value -= buy1Cost;
        ServiceCenter.Instance.playerData.factoryUpgrade1Level.value++;
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.gold);
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.factoryUpgrade1Level);
        upgrade1Image.sprite = FactoryManager.Instance.factoryUpgrades[0].GetCurrentSprite();
        upgrade1Image.SetNativeSize();

        ServiceCenter.Instance.AddHouseValueFromGarden(1, ServiceCenter.Instance.playerData.factoryUpgrade1Level.value);
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.houseValue);
    }

    public void Buy2()
    {
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);

        // Same as Buy1 for slot 2, charging buy2Cost.
        ServiceCenter.Instance.playerData.gold.value -= buy2Cost;
        ServiceCenter.Instance.playerData.factoryUpgrade2Level.value++;
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.gold);
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.factoryUpgrade2Level);
        upgrade2Image.sprite = FactoryManager.Instance.factoryUpgrades[1].GetCurrentSprite();
        upgrade2Image.SetNativeSize();

        ServiceCenter.Instance.AddHouseValueFromGarden(2, ServiceCenter.Instance.playerData.factoryUpgrade2Level.value);
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.houseValue);
    }

    public void Buy3()
    {
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);


        // Same as Buy1 for slot 3, charging buy3Cost.
        ServiceCenter.Instance.playerData.gold.value -= buy3Cost;
        ServiceCenter.Instance.playerData.factoryUpgrade3Level.value++;
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.gold);
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.factoryUpgrade3Level);
        upgrade3Image.sprite = FactoryManager.Instance.factoryUpgrades[2].GetCurrentSprite();
        upgrade3Image.SetNativeSize();

        ServiceCenter.Instance.AddHouseValueFromGarden(3, ServiceCenter.Instance.playerData.factoryUpgrade3Level.value);
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.houseValue);
    }

    public void Buy4()
    {
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);


        // Same as Buy1 for slot 4, charging buy4Cost.
        ServiceCenter.Instance.playerData.gold.value -= buy4Cost;
        ServiceCenter.Instance.playerData.factoryUpgrade4Level.value++;
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.gold);
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.factoryUpgrade4Level);
        upgrade4Image.sprite = FactoryManager.Instance.factoryUpgrades[3].GetCurrentSprite();
        upgrade4Image.SetNativeSize();

        ServiceCenter.Instance.AddHouseValueFromGarden(4, ServiceCenter.Instance.playerData.factoryUpgrade4Level.value);
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.houseValue);
    }

    /// <summary>
    /// Refreshes every button, price, value and picture from the current gold and levels.
    /// affordable counts the actions the player can afford right now and drives the upgrade arrow.
    /// </summary>
    private void UpdateGold()
    {
        int affordable = 0;

        //upgrade 1
        if (ServiceCenter.Instance.playerData.factoryUpgrade1Level.value == 0)
        {
            // At level 0 the slot shows only the buy button. From level 1 on it shows only the
            // upgrade button.
            buyUpgrade1Button.gameObject.SetActive(true);
            upgrade1Button.gameObject.SetActive(false);

            cost1BuyText.text = FactorySceneUI.Instance.templateList.ParseToString(buy1Cost);
            if (buy1Cost <= ServiceCenter.Instance.playerData.gold.value)
            {
                buyUpgrade1Button.interactable = true;
                affordable++;
            }
            else
            {
                buyUpgrade1Button.interactable = false;
            }

            // The custom format multiplies by 100 and puts a literal minus in front, for example
            // 0.05 becomes "-5.0%".
            buyUpgrade1ValueText.text = ServiceCenter.Instance.GetNextFactoryUpgrade1Value().ToString("-0.0%");
        }
        else
        {
            buyUpgrade1Button.gameObject.SetActive(false);
            upgrade1Button.gameObject.SetActive(true);
        }

        // Also computed at level 0, where the exponent is -1 and gives initCost1 /
        // costCoefficient1, for example 100 / 2 = 50. The upgrade button is hidden then, but its
        // interactable state and price label are still set.
        double cost = initCost1 * Math.Pow(costCoefficient1,
                          ServiceCenter.Instance.playerData.factoryUpgrade1Level.value - 1);
        // maxLevel is a double, so the level is compared with it as a number.
        if (ServiceCenter.Instance.playerData.factoryUpgrade1Level.value < maxLevel)
        {
            if (cost <= ServiceCenter.Instance.playerData.gold.value)
            {
                upgrade1Button.interactable = true;
                // At level 0 the buy button has already been counted, so this check keeps one
                // upgrade from adding to affordable twice.
                if (ServiceCenter.Instance.playerData.factoryUpgrade1Level.value > 0)
                {
                    affordable++;
                }
            }
            else
            {
                upgrade1Button.interactable = false;
            }

            cost1Text.text = FactorySceneUI.Instance.templateList.ParseToString(cost);
        }
        else
        {
            upgrade1Button.interactable = false;
            cost1Text.text = "MAX LEVEL";
        }

        // Set whether or not the slot is maxed, so the label always shows the next-level value.
        upgrade1ValueText.text = ServiceCenter.Instance.GetNextFactoryUpgrade1Value().ToString("-0.0%");

        // The picture is refreshed on every redraw, not only after a purchase, so it follows level
        // changes made elsewhere.
        upgrade1Image.sprite = FactoryManager.Instance.factoryUpgrades[0].GetCurrentSprite();
        upgrade1Image.SetNativeSize();

        //upgrade 2
        if (ServiceCenter.Instance.playerData.factoryUpgrade2Level.value == 0)
        {
            buyUpgrade2Button.gameObject.SetActive(true);
            upgrade2Button.gameObject.SetActive(false);

            cost2BuyText.text = FactorySceneUI.Instance.templateList.ParseToString(buy2Cost);
            if (buy2Cost <= ServiceCenter.Instance.playerData.gold.value)
            {
                buyUpgrade2Button.interactable = true;
                affordable++;
            }
            else
            {
                buyUpgrade2Button.interactable = false;
            }

            // "+0.0%" puts a literal plus in front, for example 0.125 becomes "+12.5%".
            buyUpgrade2ValueText.text = ServiceCenter.Instance.GetNextFactoryUpgrade2Value().ToString("+0.0%");
        }
        else
        {
            buyUpgrade2Button.gameObject.SetActive(false);
            upgrade2Button.gameObject.SetActive(true);
        }

        cost = initCost2 * Math.Pow(costCoefficient2, ServiceCenter.Instance.playerData.factoryUpgrade2Level.value - 1);
        if (ServiceCenter.Instance.playerData.factoryUpgrade2Level.value < maxLevel)
        {
            if (cost <= ServiceCenter.Instance.playerData.gold.value)
            {
                upgrade2Button.interactable = true;
                if (ServiceCenter.Instance.playerData.factoryUpgrade2Level.value > 0)
                {
                    affordable++;
                }
            }
            else
            {
                upgrade2Button.interactable = false;
            }

            cost2Text.text = FactorySceneUI.Instance.templateList.ParseToString(cost);
        }
        else
        {
            upgrade2Button.interactable = false;
            cost2Text.text = "MAX LEVEL";
        }

        upgrade2ValueText.text = ServiceCenter.Instance.GetNextFactoryUpgrade2Value().ToString("+0.0%");

        upgrade2Image.sprite = FactoryManager.Instance.factoryUpgrades[1].GetCurrentSprite();
        upgrade2Image.SetNativeSize();

        //upgrade 3
        if (ServiceCenter.Instance.playerData.factoryUpgrade3Level.value == 0)
        {
            buyUpgrade3Button.gameObject.SetActive(true);
            upgrade3Button.gameObject.SetActive(false);

            cost3BuyText.text = FactorySceneUI.Instance.templateList.ParseToString(buy3Cost);
            if (buy3Cost <= ServiceCenter.Instance.playerData.gold.value)
            {
                buyUpgrade3Button.interactable = true;
                affordable++;
            }
            else
            {
                buyUpgrade3Button.interactable = false;
            }

            // Bounds check before indexing factoryMachineFactors by level. Past the end of the
            // list, the buy value label keeps its last text.
            if (ServiceCenter.Instance.playerData.factoryUpgrade3Level.value < FactorySceneUI.Instance.upgradeFactoryToMachine.factoryMachineFactors.Count)
            {
                float machineFactor = FactorySceneUI.Instance.upgradeFactoryToMachine
                    .factoryMachineFactors[ServiceCenter.Instance.playerData.factoryUpgrade3Level.value].factor;
                // The 'x' is a literal, so a factor of 1.5 shows as "x1.5".
                buyUpgrade3ValueText.text = machineFactor.ToString("x0.0");
            }
        }
        else
        {
            buyUpgrade3Button.gameObject.SetActive(false);
            upgrade3Button.gameObject.SetActive(true);
        }

        cost = initCost3 * Math.Pow(costCoefficient3, ServiceCenter.Instance.playerData.factoryUpgrade3Level.value - 1);
        if (ServiceCenter.Instance.playerData.factoryUpgrade3Level.value < maxLevel)
        {
            if (cost <= ServiceCenter.Instance.playerData.gold.value)
            {
                upgrade3Button.interactable = true;
                if (ServiceCenter.Instance.playerData.factoryUpgrade3Level.value > 0)
                {
                    affordable++;
                }
            }
            else
            {
                upgrade3Button.interactable = false;
            }

            cost3Text.text = FactorySceneUI.Instance.templateList.ParseToString(cost);
        }
        else
        {
            upgrade3Button.interactable = false;
            cost3Text.text = "MAX LEVEL";
        }


        // Uses the same bound to pick the machine for the current level. Past the end, the value
        // and title labels keep their last text.
        if (ServiceCenter.Instance.playerData.factoryUpgrade3Level.value < FactorySceneUI.Instance.upgradeFactoryToMachine
            .factoryMachineFactors.Count)
        {
            FactoryMachineFactor machine = FactorySceneUI.Instance.upgradeFactoryToMachine
                .factoryMachineFactors[ServiceCenter.Instance.playerData.factoryUpgrade3Level.value];
            float machineFactor = machine.factor;
            // Falls back to "Wood" for any machineID outside 1 to 8.
            string name = "Wood";
            if (machine.machineID == 1)
            {
                name = "Wood";
            }
            else if (machine.machineID == 2)
            {
                name = "Paint";
            }
            else if (machine.machineID == 3)
            {
                name = "Fabric";
            }
            else if (machine.machineID == 4)
            {
                name = "Metal";
            }
            else if (machine.machineID == 5)
            {
                name = "Cotton";
            }
            else if (machine.machineID == 6)
            {
                name = "Glass";
            }
            else if (machine.machineID == 7)
            {
                name = "Bamboo";
            }
            else if (machine.machineID == 8)
            {
                name = "Flower";
            }

            upgrade3ValueText.text = machineFactor.ToString("x0.0");
            // For example, machineID 2 gives the title "Paint Output".
            upgrade3TitleText.text = name + " Output";
        }

        upgrade3Image.sprite = FactoryManager.Instance.factoryUpgrades[2].GetCurrentSprite();
        upgrade3Image.SetNativeSize();

        //upgrade 4
        if (ServiceCenter.Instance.playerData.factoryUpgrade4Level.value == 0)
        {
            buyUpgrade4Button.gameObject.SetActive(true);
            upgrade4Button.gameObject.SetActive(false);

            cost4BuyText.text = FactorySceneUI.Instance.templateList.ParseToString(buy4Cost);
            if (buy4Cost <= ServiceCenter.Instance.playerData.gold.value)
            {
                buyUpgrade4Button.interactable = true;
                affordable++;
            }
            else
            {
                buyUpgrade4Button.interactable = false;
            }

            // Whole percent with a plus, for example 0.25 becomes "+25%".
            buyUpgrade4ValueText.text = ServiceCenter.Instance.GetNextFactoryUpgrade4Value().ToString("+0%");
        }
        else
        {
            buyUpgrade4Button.gameObject.SetActive(false);
            upgrade4Button.gameObject.SetActive(true);
        }

        cost = initCost4 * Math.Pow(costCoefficient4, ServiceCenter.Instance.playerData.factoryUpgrade4Level.value - 1);
        if (ServiceCenter.Instance.playerData.factoryUpgrade4Level.value < maxLevel)
        {
            if (cost <= ServiceCenter.Instance.playerData.gold.value)
            {
                upgrade4Button.interactable = true;
                if (ServiceCenter.Instance.playerData.factoryUpgrade4Level.value > 0)
                {
                    affordable++;
                }
            }
            else
            {
                upgrade4Button.interactable = false;
            }

            cost4Text.text = FactorySceneUI.Instance.templateList.ParseToString(cost);
        }
        else
        {
            upgrade4Button.interactable = false;
            cost4Text.text = "MAX LEVEL";
        }

        upgrade4ValueText.text = ServiceCenter.Instance.GetNextFactoryUpgrade4Value().ToString("+0%");

        upgrade4Image.sprite = FactoryManager.Instance.factoryUpgrades[3].GetCurrentSprite();
        upgrade4Image.SetNativeSize();

        // For example, an affordable buy on slot 1 at level 0 and an affordable upgrade on slot 2
        // at level 3 give affordable = 2, so the arrow shows. With none affordable it hides.
        FactorySceneUI.Instance.factoryUpgradeArrow.SetActive(affordable > 0);
    }

    /// <summary>
    /// Only redraws. Activating the popup's GameObject is left to the caller.
    /// </summary>
    public void ShowPopup()
    {
        UpdateGold();
    }

    public void ClosePopup()
    {
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
        // Slides the cached child over 0.5 seconds and deactivates the popup only in OnComplete,
        // so the panel stays visible while it moves. The child keeps its final position
        // afterwards.
        firstChild.DOAnchorPosY(-360, 0.5f).OnComplete(() =>
        {
            gameObject.SetActive(false);
        });
        // The tween runs on its own, so this sound plays right away together with the click, not
        // when the slide ends.
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
    }
}
