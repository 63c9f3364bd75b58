/*
 * Shows a prestige offer and, when it is accepted, resets the player's progress in exchange for a
 * permanent multiplier. ShowPopup and Prestige both get that multiplier from GetPrestigeX, which
 * reads the factory's current gold per second, so the percentage shown matches the value stored.
 * Prestige changes the shared player data held by ServiceCenter and records gold through the
 * tracking service fetched in Start. It then closes the popup and reloads the factory scene, which
 * is rebuilt from the reset data.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PrestigePopup : MonoBehaviour
{
    public static PrestigePopup Instance
    {
        get { return _instance; }
    }

    public Text titleText;
    public Text prestigeText;

    private TrackingService trackingService;
    /// <summary>
    /// Set only on a duplicate that Awake is destroying, so that its OnDestroy leaves the live
    /// instance's static reference intact.
    /// </summary>
    private bool bSkipDestroy;
    private static PrestigePopup _instance;

    private void Awake()
    {
        // Keeps one popup per scene: a second copy destroys itself instead of replacing the
        // registered instance.
        if (_instance != null && _instance != this)
        {
            bSkipDestroy = true;
            Destroy(gameObject);
            return;
        }

        _instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        trackingService = ServiceCenter.Instance.GetService<TrackingService>();
    }

    // Update is called once per frame
    void Update()
    {
    }

    private void OnDestroy()
    {
        if (bSkipDestroy)
        {
            return;
        }

        _instance = null;
    }

    public void ShowPopup(String title)
    {
        // The ratio is scaled to a percentage for display; for example, 4000 gold per second gives
        // sqrt(4) = 2, shown as +200.00%.
        double prestigeX = GetPrestigeX() * 100;
        prestigeText.text = "+" + prestigeX.ToString("0.00") + "%";
        titleText.text = title;
        gameObject.SetActive(true);
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
    }

    public void ClosePopup()
    {
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
        gameObject.SetActive(false);
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
    }

    private float GetPrestigeX()
    {
        // Takes the square root of gold per second in thousands, so the multiplier grows more
        // slowly than income: 4000/s gives 2 and 16000/s gives 4.
        return Mathf.Sqrt((float)FactorySceneUI.Instance.GetCurrentGoldPerSec() / 1000.0f);
    }

    public void Prestige()
    {
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
        // Prestige is allowed only above 100000 gold; otherwise the click just plays the button
        // sound.
        if (ServiceCenter.Instance.playerData.gold.value > 100000)
        {
            // Captured before any reset, because GetPrestigeX reads the current income.
            ServiceCenter.Instance.playerData.prestigeX = GetPrestigeX();
            ServiceCenter.Instance.playerData.prestigeCount = ServiceCenter.Instance.playerData.prestigeCount + 1;
            ServiceCenter.Instance.playerData.fameCount = 0;
            ServiceCenter.Instance.playerData.gold.value = 20;
            // Gold is pushed to the tracking service after the change so that its tracked copy
            // matches the reset value.
            trackingService.UpdateObject(ServiceCenter.Instance.playerData.gold);

            ServiceCenter.Instance.playerData.isViewOrder = false;
            ServiceCenter.Instance.playerData.currentInListOrder = -1;
            ServiceCenter.Instance.playerData.prevOrderId = 1000;
            ServiceCenter.Instance.playerData.prevRandOrderId = 0;
            ServiceCenter.Instance.playerData.currentSelectOrder = 0;
            ServiceCenter.Instance.playerData.currentMapOrder = 0;

            ServiceCenter.Instance.playerData.factoryUpgrade1Level.value = 0;
            ServiceCenter.Instance.playerData.factoryUpgrade2Level.value = 0;
            ServiceCenter.Instance.playerData.factoryUpgrade3Level.value = 0;
            ServiceCenter.Instance.playerData.factoryUpgrade4Level.value = 0;

            ServiceCenter.Instance.playerData.material = new MaterialData();
            ServiceCenter.Instance.playerData.machineStorage = new MachineStorage();
            ServiceCenter.Instance.playerData.factoryOrderDatas.Clear();
            ServiceCenter.Instance.playerData.randOrderDatas.Clear();

            ServiceCenter.Instance.playerData.mapOrderData.order1Cancelled = false;
            ServiceCenter.Instance.playerData.mapOrderData.order2Cancelled = false;
            ServiceCenter.Instance.playerData.mapOrderData.order3Cancelled = false;
            ServiceCenter.Instance.playerData.mapOrderData.order1Data = null;
            ServiceCenter.Instance.playerData.mapOrderData.order2Data = null;
            ServiceCenter.Instance.playerData.mapOrderData.order3Data = null;
            ServiceCenter.Instance.playerData.mapOrderData.timeRemaining = "";

            ClosePopup();

            // Integer division groups counts in threes: prestige counts 3 to 5 give 1 and counts 6
            // to 8 give 2, so these events fire on every prestige within those ranges.
            if (ServiceCenter.Instance.playerData.prestigeCount / 3 == 1)
            {
                ServiceCenter.Instance.AnalyticTracking(ServiceCenter.TRACKINGEVENTS.TUT4_Completed);
                ServiceCenter.Instance.AnalyticTracking(ServiceCenter.TRACKINGEVENTS.Prestige_Map1_to_Map2);
            }
            else if (ServiceCenter.Instance.playerData.prestigeCount / 3 == 2)
            {
                ServiceCenter.Instance.AnalyticTracking(ServiceCenter.TRACKINGEVENTS.Prestige_Map2_to_Map3);
            }

            // Reloading the scene rebuilds the factory from the data reset above.
            SceneManager.LoadScene("FactoryScene");
        }
    }
}
