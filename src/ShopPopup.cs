/*
 * Runs a singleton shop panel with three tabs: bank, boosters and upgrades. Init runs once and
 * builds one item under boosterContent for each booster marked canBuy. Each item shows the
 * booster's duration, icon, multiplier and gem price, and its button spends gems and appends a
 * BoosterData to the player data. UpdateGem walks the same booster list in the same order to
 * switch buy buttons and hint arrows on or off against the current gem count. ShowPopup fills the
 * bank pack labels, chooses the starter or special pack and opens a tab. Buy methods start a store
 * purchase or a rewarded ad, while Confirm methods add the gems and, for the starter and special
 * packs, boosters.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ShopPopup : MonoBehaviour
{
    /// <summary>
    /// Source of boosters for the booster tab. Init and UpdateGem both skip entries without canBuy
    /// and take the rest in list order, so the n-th child of boosterContent belongs to the n-th
    /// buyable booster.
    /// </summary>
    public BoosterScriptable boosterScriptable;

    /// <summary>
    /// Instantiated once per buyable booster. The code looks up children named Timer, Image,
    /// xNumber (with an Outline) and BuyButton, which in turn holds Cost and Arrow, so the prefab
    /// must contain all of them.
    /// </summary>
    public GameObject boosterItemPref;

    /// <summary>
    /// Tab toggles. Their listeners are added once in Init, and ShowPopup drives them by index.
    /// </summary>
    public Toggle bankToggle;
    public Toggle boosterToggle;
    public Toggle upgradeToggle;

    /// <summary>
    /// Parent of the spawned booster items. The booster tab shows and hides this transform's
    /// grandparent, not this transform itself.
    /// </summary>
    public Transform boosterContent;
    public Transform bankContent;
    public Transform upgradeContent;

    public Transform packFree;
    public Transform pack1;
    public Transform pack2;
    public Transform pack3;

    public Transform packMost;
    public Transform packBest;
    /// <summary>
    /// Exactly one of packStarter and packSpecial is made visible in ShowPopup, depending on
    /// playerData.hasStarter.
    /// </summary>
    public Transform packStarter;

    public Transform packSpecial;

    public Text packFreeNumberText;

    public Text pack1NumberText;
    public Text pack1CostText;

    public Text pack2NumberText;
    public Text pack2CostText;

    public Text pack3NumberText;
    public Text pack3CostText;

    public Text packMostNumberText;
    public Text packMostCostText;

    public Text packBestNumberText;
    public Text packBestCostText;

    /// <summary>
    /// The B1 to B4 labels show "x" plus the number of Booster_1.1 to Booster_4.1 entries that the
    /// matching Confirm method grants.
    /// </summary>
    public Text packStarterNumberText;
    public Text packStarterCostText;
    public Text packStarterB1Text;
    public Text packStarterB2Text;
    public Text packStarterB3Text;
    public Text packStarterB4Text;

    public Text packSpecialNumberText;
    public Text packSpecialCostText;
    public Text packSpecialB1Text;
    public Text packSpecialB2Text;
    public Text packSpecialB3Text;
    public Text packSpecialB4Text;

    /// <summary>
    /// Made non-interactable in ShowPopup once playerData.hasSpecial is true.
    /// </summary>
    public Button packSpecialBuyButton;

    /// <summary>
    /// Gems added by ConfirmFree and shown on the free pack label.
    /// </summary>
    public int freeValue = 5;

    public int pack1Value = 5;
    /// <summary>
    /// Fallback price text, used when the store returns a price string with no characters.
    /// </summary>
    public string pack1Cost = "$0.99";

    public int pack2Value = 5;
    public string pack2Cost = "$1.99";

    public int pack3Value = 5;
    public string pack3Cost = "$4.99";

    public int packMostValue = 5;
    public string packMostCost = "$2.99";

    public int packBestValue = 5;
    public string packBestCost = "$2.99";

    public int packStarterValue = 5;

    /// <summary>
    /// Each value N makes ConfirmStarter append N separate BoosterData entries for its booster id.
    /// A value of zero or less grants none.
    /// </summary>
    public int packStarterB1Value = 5;
    public int packStarterB2Value = 5;
    public int packStarterB3Value = 5;
    public int packStarterB4Value = 5;
    
    public string packStarterCost = "$2.99";

    public int packSpecialValue = 5;
    
    /// <summary>
    /// Per-booster counts for ConfirmSpecial, applied the same way as the starter counts.
    /// </summary>
    public int packSpecialB1Value = 5;
    public int packSpecialB2Value = 5;
    public int packSpecialB3Value = 5;
    public int packSpecialB4Value = 5;
    
    public string packSpecialCost = "$2.99";

    /// <summary>
    /// Tab labels are drawn at alpha 1 when their tab is on and at alpha 0.5 when it is off.
    /// </summary>
    public Text bankToggleLabel;
    public Text boosterToggleLabel;
    public Text upgradeToggleLabel;

    /// <summary>
    /// Set by ShowBoosterHint and cleared by ClosePopup. While it is set, affordable buy buttons
    /// show their Arrow, and a purchase also logs a tutorial event.
    /// </summary>
    private bool bHintBooster = false;
    
    private bool IsViewBank = false;

    /// <summary>
    /// Singleton reference. Awake keeps the first instance, and OnDestroy clears it.
    /// </summary>
    private static ShopPopup _instance;
    public static ShopPopup Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Ensures Init runs once. ShowPopup can activate the object and run Init before Start is
    /// called, so Start checks this flag to avoid building the items twice.
    /// </summary>
    bool bStarted = false;

    private Transform firstChild;

    void Awake()
    {
        // A duplicate sets bSkipDestroy before destroying itself. Its OnDestroy then leaves the
        // live instance and its gem tracking untouched, since the duplicate never registered any
        // tracking.
        if (_instance != null && _instance != this)
        {
            bSkipDestroy = true;
            Destroy(this.gameObject);
            return;
        }
        else
        {
            _instance = this;
        }
    }

    /// <summary>
    /// Assigned in Start. The buy listeners, the Confirm methods and OnDestroy all call it, so they
    /// depend on Start having run.
    /// </summary>
    private TrackingService trackingService;

    // Start is called before the first frame update
    void Start()
    {
        trackingService = ServiceCenter.Instance.GetService<TrackingService>();
        // Registers UpdateGem against the gem object. OnDestroy removes the same pair.
        trackingService.AddTracking(ServiceCenter.Instance.playerData.gem, UpdateGem);
        
        if (!bStarted)
            Init();
    }

    private void Init()
    {
        DateTime currentTime = DateTime.Now;
        
        // Builds one item per buyable booster. Skipped entries get no child, which keeps the
        // indices used by UpdateGem aligned.
        for (int i = 0; i < boosterScriptable.boosters.Count; i++)
        {
            Booster booster = boosterScriptable.boosters[i];
            
            if (!booster.canBuy)
            {
                continue;
            }
            
            GameObject go = Instantiate(boosterItemPref);

            string strText = "";
            
            // booster.time is in seconds, and the label shows only the largest nonzero unit,
            // padded to two digits. For example, 5400 gives hour 1 and minute 30, shown as "01h".
            // 900 gives "15m", and 45 gives "45s".
            int hour = booster.time / 60 / 60;
            int minute = (booster.time / 60) - (hour * 60);

            if (hour > 0)
            {
                strText = string.Format("{0:D2}h", (hour));
            }
            else if (minute > 0)
            {
                strText = string.Format("{0:D2}m", (minute));
            }
            else
            {
                strText = string.Format("{0:D2}s", (booster.time));
            }
            
            go.transform.Find("Timer").GetComponent<Text>().text = strText;
            go.transform.Find("Image").GetComponent<Image>().sprite = GetBoosterSpriteByID(booster.id);

            
            // Ids starting with Booster_1. or Booster_4. show "x" plus booster.x, each prefix with
            // its own text and outline colours. All other boosters leave the multiplier label
            // blank.
            if (booster.id.StartsWith("Booster_1."))
            {
                go.transform.Find("xNumber").GetComponent<Text>().text = "x" + booster.x;

                Color hColor = Color.white;
                ColorUtility.TryParseHtmlString("#FFC400", out hColor);
                
                go.transform.Find("xNumber").GetComponent<Text>().color = hColor;

                ColorUtility.TryParseHtmlString("#890708", out hColor);
                
                go.transform.Find("xNumber").GetComponent<Outline>().effectColor = hColor;
            }
            else if (booster.id.StartsWith("Booster_4."))
            {
                go.transform.Find("xNumber").GetComponent<Text>().text = "x" + booster.x;

                Color hColor = Color.white;
                ColorUtility.TryParseHtmlString("#0093F5", out hColor);
                
                go.transform.Find("xNumber").GetComponent<Text>().color = hColor;

                ColorUtility.TryParseHtmlString("#0D1F8C", out hColor);
                
                go.transform.Find("xNumber").GetComponent<Outline>().effectColor = hColor;
            }
            else
            {
                go.transform.Find("xNumber").GetComponent<Text>().text = "";
            }
            
            var buyBtn = go.transform.Find("BuyButton").GetComponent<Button>();
            buyBtn.transform.Find("Cost").GetComponent<Text>().text = FactorySceneUI.Instance.templateList.ParseToString(booster.price);


            // booster is declared inside the loop body, so each button's closure keeps its own
            // booster rather than the last one in the list.
            buyBtn.onClick.AddListener(() =>
            {
                // Affordability is checked again at click time. If the price exceeds the gem
                // count, nothing is bought and no sound plays.
                if (booster.price > ServiceCenter.Instance.playerData.gem.value)
                {
                    return;
                }

                if (bHintBooster)
                {
                    ServiceCenter.Instance.AnalyticTracking(Step.TUTORIALTRACKINGEVENTS.Tutorial3_9);
                }

                SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
                
                var boosterData = new BoosterData();
        
                boosterData.directUse = booster.directUse;
                boosterData.id = booster.id;

                // The end time is the local clock now plus the duration, stored with
                // DateTime.ToString(), so its text format follows the current culture. For
                // example, a 3600-second booster bought at 10:00 ends at 11:00, and
                // dRemainingSeconds starts at 3600.
                DateTime nextTimer = DateTime.Now.AddSeconds(booster.time);
        
                boosterData.timeRemaining = nextTimer.ToString();
                boosterData.dRemainingSeconds = booster.time;
        
                boosterData.x = booster.x;
                
                // The booster is added before the gems are deducted, and UpdateObject then reports
                // the new gem value to the tracking service.
                ServiceCenter.Instance.playerData.haveBoosters.Add(boosterData);
                ServiceCenter.Instance.playerData.gem.value -= booster.price;
                trackingService.UpdateObject(ServiceCenter.Instance.playerData.gem);

                ServiceCenter.Instance.AnalyticTracking("Buy_" + booster.id);
            });
            
            // Sets the initial button state from the current gem count. No Arrow is set here,
            // because UpdateGem handles that.
            if (booster.price > ServiceCenter.Instance.playerData.gem.value)
            {
                buyBtn.interactable = false;
            }
            else
            {
                buyBtn.interactable = true;
            }
            
            go.name = booster.id;
            // SetParent keeps the world transform by default, which can change the local scale
            // under a scaled canvas. Resetting localScale to one afterwards makes each item keep
            // the prefab's proportions.
            go.transform.SetParent(boosterContent);
            
            go.transform.localScale = Vector3.one;
        }
        
        // Listeners are added only here, and Init runs once, so each toggle gets one listener of
        // each kind.
        bankToggle.onValueChanged.AddListener(BankToggleChanged);
        boosterToggle.onValueChanged.AddListener(BoosterToggleChanged);
        upgradeToggle.onValueChanged.AddListener(UpgradeToggleChanged);
        
        bStarted = true;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private bool bSkipDestroy = false;
    /// <summary>
    /// Only the live instance reaches the cleanup: it clears the singleton and unregisters
    /// UpdateGem.
    /// </summary>
    private void OnDestroy()
    {
        if (bSkipDestroy)
        {
            return;
        }
        
        _instance = null;
        
        trackingService.RemoveTracking(ServiceCenter.Instance.playerData.gem, UpdateGem);
    }

    /// <summary>
    /// Shows or hides the bank content, dims its label and records the state. Of the three tab
    /// handlers, only this one plays a sound, so every ShowPopup call plays it once.
    /// </summary>
    void BankToggleChanged(bool value)
    {
        if (value)
        {
            bankContent.gameObject.SetActive(true);
            
            Color hColor = bankToggleLabel.color;
            hColor.a = 1;
            bankToggleLabel.color = hColor;
        }
        else
        {
            bankContent.gameObject.SetActive(false);
            
            Color hColor = bankToggleLabel.color;
            hColor.a = 0.5f;
            bankToggleLabel.color = hColor;
        }
        
        IsViewBank = value;
        
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
    }
    
    void BoosterToggleChanged(bool value)
    {
        if (value)
        {
            // The booster tab toggles the grandparent of boosterContent, which hides the whole
            // area that contains the items.
            boosterContent.parent.parent.gameObject.SetActive(true);
            
            Color hColor = boosterToggleLabel.color;
            hColor.a = 1;
            boosterToggleLabel.color = hColor;
        }
        else
        {
            boosterContent.parent.parent.gameObject.SetActive(false);
            
            Color hColor = boosterToggleLabel.color;
            hColor.a = 0.5f;
            boosterToggleLabel.color = hColor;
        }
    }
    
    void UpgradeToggleChanged(bool value)
    {
        if (value)
        {
            upgradeContent.gameObject.SetActive(true);
            
            Color hColor = upgradeToggleLabel.color;
            hColor.a = 1;
            upgradeToggleLabel.color = hColor;
        }
        else
        {
            upgradeContent.gameObject.SetActive(false);
            
            Color hColor = upgradeToggleLabel.color;
            hColor.a = 0.5f;
            upgradeToggleLabel.color = hColor;
        }
    }

    /// <summary>
    /// Walks the buyable boosters in Init's order and pairs each one with the child at the same
    /// index. The counter check skips boosters that have no child yet. For example, with 30 gems
    /// and prices of 20 and 50, the first button is enabled and the second is disabled.
    /// </summary>
    private void UpdateGem()
    {
        int counter = 0;
        for (int i = 0; i < boosterScriptable.boosters.Count; i++)
        {
            Booster booster = boosterScriptable.boosters[i];
            
            if (!booster.canBuy)
            {
                continue;
            }
            
            if (counter < boosterContent.childCount)
            {
                var buyBtn = boosterContent.GetChild(counter).transform.Find("BuyButton").GetComponent<Button>();

                if (booster.price > ServiceCenter.Instance.playerData.gem.value)
                {
                    buyBtn.interactable = false;
                    buyBtn.transform.Find("Arrow").gameObject.SetActive(false);
                }
                else
                {
                    buyBtn.interactable = true;
                    // The Arrow appears only on affordable items, and only while the booster hint
                    // is active.
                    buyBtn.transform.Find("Arrow").gameObject.SetActive(bHintBooster);
                }
            }
            
            counter++;
        }
    }

    /// <summary>
    /// An index of 1 opens the upgrade tab, 2 opens the booster tab, and any other value opens the
    /// bank. The object is activated first, then items are either built by Init or refreshed by
    /// UpdateGem.
    /// </summary>
    public void ShowPopup(int index)
    {
        gameObject.SetActive(true);

        if(bStarted)
            UpdateGem();
        else
            Init();
        
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);

        // After the starter pack has been bought, the special pack replaces it, and its button
        // stays locked once the special pack is owned too.
        if (ServiceCenter.Instance.playerData.hasStarter)
        {
            packStarter.gameObject.SetActive(false);
            packSpecial.gameObject.SetActive(true);

            if (ServiceCenter.Instance.playerData.hasSpecial)
            {
                packSpecialBuyButton.interactable = false;
            }
            else
            {
                packSpecialBuyButton.interactable = true;
            }
        }
        else
        {
            packStarter.gameObject.SetActive(true);
            packSpecial.gameObject.SetActive(false);
        }

        packFreeNumberText.text = freeValue.ToString();
        
        pack1NumberText.text = pack1Value.ToString();
        // Each pack asks the store for a localized price and falls back to its configured string
        // when the result is empty. The same pattern repeats for every pack below.
        pack1CostText.text = Purchaser.Instance.GetProductPrice(Purchaser.kProductIDPack1);

        if (pack1CostText.text.Length == 0)
        {
            pack1CostText.text = pack1Cost;
        }
        
        pack2NumberText.text = pack2Value.ToString();
        pack2CostText.text = Purchaser.Instance.GetProductPrice(Purchaser.kProductIDPack2);

        if (pack2CostText.text.Length == 0)
        {
            pack2CostText.text = pack2Cost;
        }
        
        pack3NumberText.text = pack3Value.ToString();
        pack3CostText.text = Purchaser.Instance.GetProductPrice(Purchaser.kProductIDPack3);

        if (pack3CostText.text.Length == 0)
        {
            pack3CostText.text = pack3Cost;
        }
        
        packMostNumberText.text = packMostValue.ToString();
        packMostCostText.text = Purchaser.Instance.GetProductPrice(Purchaser.kProductIDPackMost);

        if (packMostCostText.text.Length == 0)
        {
            packMostCostText.text = packMostCost;
        }
        
        packBestNumberText.text = packBestValue.ToString();
        packBestCostText.text = Purchaser.Instance.GetProductPrice(Purchaser.kProductIDPackBest);
        
        if (packBestCostText.text.Length == 0)
        {
            packBestCostText.text = packBestCost;
        }

        packStarterNumberText.text = packStarterValue.ToString();
        packStarterCostText.text = Purchaser.Instance.GetProductPrice(Purchaser.kProductIDPackStarter);
        
        if (packStarterCostText.text.Length == 0)
        {
            packStarterCostText.text = packStarterCost;
        }

        packStarterB1Text.text = "x" + packStarterB1Value.ToString();
        packStarterB2Text.text = "x" + packStarterB2Value.ToString();
        packStarterB3Text.text = "x" + packStarterB3Value.ToString();
        packStarterB4Text.text = "x" + packStarterB4Value.ToString();

        packSpecialNumberText.text = packSpecialValue.ToString();
        packSpecialCostText.text = Purchaser.Instance.GetProductPrice(Purchaser.kProductIDPackSpecial);
        
        if (packSpecialCostText.text.Length == 0)
        {
            packSpecialCostText.text = packSpecialCost;
        }

        packSpecialB1Text.text = "x" + packSpecialB1Value.ToString();
        packSpecialB2Text.text = "x" + packSpecialB2Value.ToString();
        packSpecialB3Text.text = "x" + packSpecialB3Value.ToString();
        packSpecialB4Text.text = "x" + packSpecialB4Value.ToString();

        // The upgrade popup's ShowPopup is called on every opening, whichever tab is selected.
        UpgradeFactoryPopup.Instance.ShowPopup();

        // Setting isOn raises onValueChanged only when the value changes, so the explicit
        // Invoke(true) shows the chosen tab even if it was already on. The other two handlers get
        // Invoke(false) so their content is hidden regardless of their toggle state.
        if (index == 1)
        {
            upgradeToggle.isOn = true;
            upgradeToggle.onValueChanged.Invoke(true);
            boosterToggle.onValueChanged.Invoke(false);
            bankToggle.onValueChanged.Invoke(false);
        }
        else if (index == 2)
        {
            boosterToggle.isOn = true;
            boosterToggle.onValueChanged.Invoke(true);
            upgradeToggle.onValueChanged.Invoke(false);
            bankToggle.onValueChanged.Invoke(false);
        }
        else
        {
            bankToggle.isOn = true;
            bankToggle.onValueChanged.Invoke(true);
            upgradeToggle.onValueChanged.Invoke(false);
            boosterToggle.onValueChanged.Invoke(false);
        }
    }

    /// <summary>
    /// Closing clears the booster hint and hides the panel. It also closes the booster popup if
    /// that is showing, and then opens the level-up popup if ServiceCenter reports a pending
    /// level-up.
    /// </summary>
    public void ClosePopup()
    {
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);

        bHintBooster = false;
        gameObject.SetActive(false);

        if (BoosterPopup.Instance && BoosterPopup.Instance.IsShowing())
        {
            BoosterPopup.Instance.ShowPopup(false);
        }
        
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
        
        if (ServiceCenter.Instance.IsLevelUp())
        {
            FactorySceneUI.Instance.levelUpPopup.ShowPopup(ServiceCenter.Instance.playerData.houseValue.level);
        }
    }
    
    /// <summary>
    /// Turns the hint on and refreshes the buttons immediately, so arrows appear on affordable
    /// boosters without waiting for a gem change.
    /// </summary>
    public void ShowBoosterHint()
    {
        bHintBooster = true;
        
        UpdateGem();

        ServiceCenter.Instance.AnalyticTracking(ServiceCenter.TRACKINGEVENTS.TUT3_Completed);
    }

    /// <summary>
    /// Linear search that returns the sprite of the first booster with a matching id, or null if
    /// there is no match.
    /// </summary>
    private Sprite GetBoosterSpriteByID(string id)
    {
        for (int i = 0; i < boosterScriptable.boosters.Count; i++)
        {
            if (boosterScriptable.boosters[i].id == id)
            {
                return boosterScriptable.boosters[i].sprite;
            }
        }

        return null;
    }

    #region Free
    /// <summary>
    /// Only starts the rewarded video. The gems are added separately by ConfirmFree.
    /// </summary>
    public void BuyFree()
    {
        AdsManager.Instance.ShowRewardBasedVideo();
        ServiceCenter.Instance.AnalyticTracking(ServiceCenter.TRACKINGEVENTS.WatchAds_Bank_FreeGems);
        
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
    }
    #endregion

    #region Pack
    /// <summary>
    /// Buy methods only request the store purchase, log a tap event and play a sound. The gems and
    /// boosters are added by the matching Confirm method.
    /// </summary>
    public void BuyPack1()
    {
        Purchaser.Instance.purchase(Purchaser.kProductIDPack1);
        ServiceCenter.Instance.AnalyticTracking(ServiceCenter.TRACKINGEVENTS.Pack1_Bank_Tap);

        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
    }
    public void BuyPack2()
    {
        Purchaser.Instance.purchase(Purchaser.kProductIDPack2);
        ServiceCenter.Instance.AnalyticTracking(ServiceCenter.TRACKINGEVENTS.Pack2_Bank_Tap);
        
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
    }
    public void BuyPack3()
    {
        Purchaser.Instance.purchase(Purchaser.kProductIDPack3);
        ServiceCenter.Instance.AnalyticTracking(ServiceCenter.TRACKINGEVENTS.Pack3_Bank_Tap);
        
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
    }
    public void BuyMost()
    {
        Purchaser.Instance.purchase(Purchaser.kProductIDPackMost);
        ServiceCenter.Instance.AnalyticTracking(ServiceCenter.TRACKINGEVENTS.MostPopular_Bank_Tap);
        
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
    }
    public void BuyBest()
    {
        Purchaser.Instance.purchase(Purchaser.kProductIDPackBest);
        ServiceCenter.Instance.AnalyticTracking(ServiceCenter.TRACKINGEVENTS.BestValue_Bank_Tap);
        
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
    }
    public void BuyStarter()
    {
        Purchaser.Instance.purchase(Purchaser.kProductIDPackStarter);
        ServiceCenter.Instance.AnalyticTracking(ServiceCenter.TRACKINGEVENTS.StarterPack_Bank_Tap);
        
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
    }
    public void BuySpecial()
    {
        Purchaser.Instance.purchase(Purchaser.kProductIDPackSpecial);
        ServiceCenter.Instance.AnalyticTracking(ServiceCenter.TRACKINGEVENTS.SpecialPack_Bank_Tap);
        
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
    }
    #endregion

    #region Confirm

    /// <summary>
    /// Confirm methods add their pack's value to the gem count and then report the gem object to
    /// the tracking service.
    /// </summary>
    public void ConfirmFree()
    {
        ServiceCenter.Instance.playerData.gem.value += freeValue;
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.gem);
    }
    public void ConfirmPack1()
    {
        ServiceCenter.Instance.playerData.gem.value += pack1Value; 
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.gem);
    }
    public void ConfirmPack2()
    {
        ServiceCenter.Instance.playerData.gem.value += pack2Value; 
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.gem);
    }
    public void ConfirmPack3()
    {
        ServiceCenter.Instance.playerData.gem.value += pack3Value; 
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.gem);
    }
    public void ConfirmMost()
    {
        ServiceCenter.Instance.playerData.gem.value += packMostValue;
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.gem);
    }
    public void ConfirmBest()
    {
        ServiceCenter.Instance.playerData.gem.value += packBestValue;
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.gem);
    }
    /// <summary>
    /// Marks the starter pack as owned, so the next ShowPopup shows the special pack instead. Then
    /// it adds gems and grants boosters for four fixed ids. A block adds nothing if its id is
    /// missing from the list, and canBuy is not checked, so boosters that are not sold individually
    /// can still be granted.
    /// </summary>
    public void ConfirmStarter()
    {
        ServiceCenter.Instance.playerData.hasStarter = true;
        ServiceCenter.Instance.playerData.gem.value += packStarterValue;
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.gem);
        
        // Captured once, so every entry granted in this call has the same end time. For example,
        // if B1 is 5 and the booster lasts 600 seconds, this adds five entries that all end ten
        // minutes after the confirmation.
        DateTime currentTime = DateTime.Now;
        
        if (packStarterB1Value > 0)
        {
            for (int i = 0; i < boosterScriptable.boosters.Count; i++)
            {
                Booster booster = boosterScriptable.boosters[i];
                
                if(booster.id != "Booster_1.1")
                {
                    continue;
                }

                for (int j = 0; j < packStarterB1Value; j++)
                {
                    var boosterData = new BoosterData();
                    
                    boosterData.directUse = booster.directUse;
                    boosterData.id = booster.id;
    
                    DateTime nextTimer = currentTime.AddSeconds(booster.time);
            
                    boosterData.timeRemaining = nextTimer.ToString();
                    boosterData.dRemainingSeconds = booster.time;
            
                    boosterData.x = booster.x;
            
                    ServiceCenter.Instance.playerData.haveBoosters.Add(boosterData);
                }
                
                // Stops after the first booster with this id, so duplicate ids never multiply the
                // grant.
                break;
            }
        }
        
        // Same as the first block, for Booster_2.1 with packStarterB2Value copies.
        if (packStarterB2Value > 0)
        {
            for (int i = 0; i < boosterScriptable.boosters.Count; i++)
            {
                Booster booster = boosterScriptable.boosters[i];
                
                if(booster.id != "Booster_2.1")
                {
                    continue;
                }

                for (int j = 0; j < packStarterB2Value; j++)
                {
                    var boosterData = new BoosterData();
                    
                    boosterData.directUse = booster.directUse;
                    boosterData.id = booster.id;
    
                    DateTime nextTimer = currentTime.AddSeconds(booster.time);
            
                    boosterData.timeRemaining = nextTimer.ToString();
                    boosterData.dRemainingSeconds = booster.time;
            
                    boosterData.x = booster.x;
            
                    ServiceCenter.Instance.playerData.haveBoosters.Add(boosterData);
                }
                
                break;
            }
        }
        
        // Same pattern for Booster_3.1.
        if (packStarterB3Value > 0)
        {
            for (int i = 0; i < boosterScriptable.boosters.Count; i++)
            {
                Booster booster = boosterScriptable.boosters[i];
                
                if(booster.id != "Booster_3.1")
                {
                    continue;
                }

                for (int j = 0; j < packStarterB3Value; j++)
                {
                    var boosterData = new BoosterData();
                    
                    boosterData.directUse = booster.directUse;
                    boosterData.id = booster.id;
    
                    DateTime nextTimer = currentTime.AddSeconds(booster.time);
            
                    boosterData.timeRemaining = nextTimer.ToString();
                    boosterData.dRemainingSeconds = booster.time;
            
                    boosterData.x = booster.x;
            
                    ServiceCenter.Instance.playerData.haveBoosters.Add(boosterData);
                }
                
                break;
            }
        }
        
        // Same pattern for Booster_4.1.
        if (packStarterB4Value > 0)
        {
            for (int i = 0; i < boosterScriptable.boosters.Count; i++)
            {
                Booster booster = boosterScriptable.boosters[i];
                
                if(booster.id != "Booster_4.1")
                {
                    continue;
                }

                for (int j = 0; j < packStarterB4Value; j++)
                {
                    var boosterData = new BoosterData();
                    
                    boosterData.directUse = booster.directUse;
                    boosterData.id = booster.id;
    
                    DateTime nextTimer = currentTime.AddSeconds(booster.time);
            
                    boosterData.timeRemaining = nextTimer.ToString();
                    boosterData.dRemainingSeconds = booster.time;
            
                    boosterData.x = booster.x;
            
                    ServiceCenter.Instance.playerData.haveBoosters.Add(boosterData);
                }
                
                break;
            }
        }
    }
    
    /// <summary>
    /// Mirrors ConfirmStarter but sets hasSpecial, which makes ShowPopup lock the special buy
    /// button from then on.
    /// </summary>
    public void ConfirmSpecial()
    {
        DateTime currentTime = DateTime.Now;
        
        ServiceCenter.Instance.playerData.hasSpecial = true;
        ServiceCenter.Instance.playerData.gem.value += packSpecialValue;
        trackingService.UpdateObject(ServiceCenter.Instance.playerData.gem);
        
        // Grants packSpecialB1Value copies of the first Booster_1.1 entry, all sharing currentTime
        // as their start.
        if (packSpecialB1Value > 0)
        {
            for (int i = 0; i < boosterScriptable.boosters.Count; i++)
            {
                Booster booster = boosterScriptable.boosters[i];
                
                if(booster.id != "Booster_1.1")
                {
                    continue;
                }

                for (int j = 0; j < packSpecialB1Value; j++)
                {
                    var boosterData = new BoosterData();
                    
                    boosterData.directUse = booster.directUse;
                    boosterData.id = booster.id;
    
                    DateTime nextTimer = currentTime.AddSeconds(booster.time);
            
                    boosterData.timeRemaining = nextTimer.ToString();
                    boosterData.dRemainingSeconds = booster.time;
            
                    boosterData.x = booster.x;
            
                    ServiceCenter.Instance.playerData.haveBoosters.Add(boosterData);
                }
                
                break;
            }
        }
        
        // Same pattern for Booster_2.1.
        if (packSpecialB2Value > 0)
        {
            for (int i = 0; i < boosterScriptable.boosters.Count; i++)
            {
                Booster booster = boosterScriptable.boosters[i];
                
                if(booster.id != "Booster_2.1")
                {
                    continue;
                }

                for (int j = 0; j < packSpecialB2Value; j++)
                {
                    var boosterData = new BoosterData();
                    
                    boosterData.directUse = booster.directUse;
                    boosterData.id = booster.id;
    
                    DateTime nextTimer = currentTime.AddSeconds(booster.time);
            
                    boosterData.timeRemaining = nextTimer.ToString();
                    boosterData.dRemainingSeconds = booster.time;
            
                    boosterData.x = booster.x;
            
                    ServiceCenter.Instance.playerData.haveBoosters.Add(boosterData);
                }
                
                break;
            }
        }
        
        // Same pattern for Booster_3.1.
        if (packSpecialB3Value > 0)
        {
            for (int i = 0; i < boosterScriptable.boosters.Count; i++)
            {
                Booster booster = boosterScriptable.boosters[i];
                
                if(booster.id != "Booster_3.1")
                {
                    continue;
                }

                for (int j = 0; j < packSpecialB3Value; j++)
                {
                    var boosterData = new BoosterData();
                    
                    boosterData.directUse = booster.directUse;
                    boosterData.id = booster.id;
    
                    DateTime nextTimer = currentTime.AddSeconds(booster.time);
            
                    boosterData.timeRemaining = nextTimer.ToString();
                    boosterData.dRemainingSeconds = booster.time;
            
                    boosterData.x = booster.x;
            
                    ServiceCenter.Instance.playerData.haveBoosters.Add(boosterData);
                }
                
                break;
            }
        }
        
        // Same pattern for Booster_4.1. As in the other blocks, a count of zero or less skips the
        // search entirely.
        if (packSpecialB4Value > 0) 
        {
            for (int i = 0; i < boosterScriptable.boosters.Count; i++)
            {
                Booster booster = boosterScriptable.boosters[i];
                
                if(booster.id != "Booster_4.1")
                {
                    continue;
                }

                for (int j = 0; j < packSpecialB4Value; j++)
                {
                    var boosterData = new BoosterData();
                    
                    boosterData.directUse = booster.directUse;
                    boosterData.id = booster.id;
    
                    DateTime nextTimer = currentTime.AddSeconds(booster.time);
            
                    boosterData.timeRemaining = nextTimer.ToString();
                    boosterData.dRemainingSeconds = booster.time;
            
                    boosterData.x = booster.x;
            
                    ServiceCenter.Instance.playerData.haveBoosters.Add(boosterData);
                }
                
                break;
            }
        }
    }
    
    #endregion
}
