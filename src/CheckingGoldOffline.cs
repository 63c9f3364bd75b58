/*
 * Credits factory production for time spent away. When the app loses focus, is disabled or quits,
 * the current local time is stored as text in playerData.factoryOfflineTimer, unless a time is
 * already stored, so the earliest leave is kept. After the first frame and on each focus return,
 * Check turns that text into elapsed seconds and passes them to every factory machine's
 * AddOfflineTime. It does this either at once or through a popup offering a plain claim, an
 * ad-doubled claim or a 10-gem doubled claim. Each crediting path clears the timer so the same
 * absence is not paid twice.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;

public class CheckingGoldOffline : MonoBehaviour
{
    public TemplateList templateList;
    public GameObject offLineGoldPopup;
    public Text earnText;
    public GameObject[] materialImages;
    public Text[] materialTexts;
    public Button claimButton;
    public Button adsX2Button;
    public Button gemX2Button;
    private TrackingService trackingService;
    private bool bStart;

    /// <summary>
    /// Waits for the end of the first frame before fetching TrackingService. bStart stops focus
    /// events that arrive earlier from running Check while trackingService is unset.
    /// </summary>
    private System.Collections.IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();
        trackingService = ServiceCenter.Instance.GetService<TrackingService>();
        bStart = true;
        Check();
    }

    // Application is quitting
    void OnApplicationQuit()
    {
        // Only an empty timer is written, so losing focus and then quitting keeps the earlier
        // focus-loss time.
        if(ServiceCenter.Instance.playerData.factoryOfflineTimer.Length == 0)
        {
            ServiceCenter.Instance.playerData.factoryOfflineTimer = DateTime.Now.ToString();
        }
    }

    void OnDisable()
    {
        if(ServiceCenter.Instance.playerData.factoryOfflineTimer.Length == 0)
        {
            ServiceCenter.Instance.playerData.factoryOfflineTimer = DateTime.Now.ToString();
        }
    }
    

    void OnApplicationFocus(bool hasFocus)
    {
        if(!hasFocus)
        {
            if(ServiceCenter.Instance.playerData.factoryOfflineTimer.Length == 0)
            {
                ServiceCenter.Instance.playerData.factoryOfflineTimer = DateTime.Now.ToString();
            }
            // Scaled time stops while the app is unfocused and resumes on return.
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1;

            if(bStart)
            {
                Check();
            }
        }
    }

    private DateTime GetOfflineTime(string timeString)
    {
        // DateTime.Now.ToString() keeps only whole seconds and uses the current culture, so the
        // text parses back only under that same culture. Parse throws on text it cannot read.
        return DateTime.Parse(timeString);
    }

    private void Check()
    {
        string offlineTimer = ServiceCenter.Instance.playerData.factoryOfflineTimer;
        if (offlineTimer.Length > 0)
        {
            DateTime givenTime = GetOfflineTime(offlineTimer);
            DateTime currentTime = DateTime.Now;
            TimeSpan offlineTime = currentTime.Subtract(givenTime);
            double secondsOffline = offlineTime.TotalSeconds;
            // The popup path is taken once the tutorial is done, or before step 45 if orders can
            // be generated. Otherwise the time is credited silently below.
            if ((ServiceCenter.Instance.playerData.canGenerateOrder == true && TutorialManager.Instance.tutorialStep < 45) || TutorialManager.Instance.IsDone)
            {
                // Absences of 30 seconds or less skip the popup, while 120 seconds away shows it.
                if (secondsOffline > 30)
                {
                    SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
                    // Check can run on every focus return, so each button's listeners are cleared
                    // before new ones are added that capture this secondsOffline.
                    claimButton.onClick.RemoveAllListeners();
                    claimButton.onClick.AddListener(() =>
                    {
                        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
                        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.offlineEarningSound);

                        for (int i = 0; i < FactoryManager.Instance.factoryMachines.Length; i++)
                        {
                            FactoryManager.Instance.factoryMachines[i].AddOfflineTime((float)secondsOffline);
                        }
                        trackingService.UpdateObject(ServiceCenter.Instance.playerData.material);
                        ShowMaterialFlyFx(secondsOffline);
                        offLineGoldPopup.SetActive(false);
                        ServiceCenter.Instance.playerData.factoryOfflineTimer = "";
                        ServiceCenter.Instance.AnalyticTracking(ServiceCenter.TRACKINGEVENTS.OfflineEarning_Claim);
                    });

                    adsX2Button.onClick.RemoveAllListeners();
                    adsX2Button.onClick.AddListener(() =>
                    {
                        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);

                        // The doubled credit runs only in the reward callback. If the ad fails,
                        // nothing is credited and the popup stays open.
                        AdsManager.Instance.ShowVideoReward(() =>
                        {
                            SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.offlineEarningSound);

                            double newSecondsOffline = secondsOffline * 2;
                            for (int i = 0; i < FactoryManager.Instance.factoryMachines.Length; i++)
                            {
                                FactoryManager.Instance.factoryMachines[i].AddOfflineTime((float)newSecondsOffline);
                            }
                            trackingService.UpdateObject(ServiceCenter.Instance.playerData.material);
                            // The fly effect receives the undoubled seconds; they only decide
                            // which materials spawn icons.
                            ShowMaterialFlyFx(secondsOffline);
                            offLineGoldPopup.SetActive(false);
                            ServiceCenter.Instance.playerData.factoryOfflineTimer = "";
                            ServiceCenter.Instance.AnalyticTracking(ServiceCenter.TRACKINGEVENTS.OfflineEarning_X2_Watch_Video);
                        }, () =>
                        {
                            //fail to watch ads
                        });
                    });

                    gemX2Button.onClick.RemoveAllListeners();
                    gemX2Button.onClick.AddListener(() =>
                    {
                        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
                        // Without 10 gems the click does nothing and the popup stays open.
                        int priceGem = 10;
                        if (ServiceCenter.Instance.playerData.gem.value >= priceGem)
                        {
                            SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.offlineEarningSound);
                            ServiceCenter.Instance.playerData.gem.value -= priceGem;
                            trackingService.UpdateObject(ServiceCenter.Instance.playerData.gem);
                            double newSecondsOffline = secondsOffline * 2;
                            for (int i = 0; i < FactoryManager.Instance.factoryMachines.Length; i++)
                            {
                                FactoryManager.Instance.factoryMachines[i].AddOfflineTime((float)newSecondsOffline);
                            }
                            trackingService.UpdateObject(ServiceCenter.Instance.playerData.material);
                            ShowMaterialFlyFx(secondsOffline);
                            offLineGoldPopup.SetActive(false);
                            ServiceCenter.Instance.playerData.factoryOfflineTimer = "";
                            ServiceCenter.Instance.AnalyticTracking(ServiceCenter.TRACKINGEVENTS.OfflineEarning_X2_Gem);
                        }

                    });
                    // Texts are filled by machine index, so materialTexts and materialImages need
                    // at least as many entries as factoryMachines. Until a button is used the
                    // timer keeps its value, so a later Check recomputes from the same start and
                    // shows the popup again.
                    for (int i = 0; i < FactoryManager.Instance.factoryMachines.Length; i++)
                    {
                        materialTexts[i].text = templateList.ParseToString(FactoryManager.Instance.factoryMachines[i].GetOfflineResult((float)secondsOffline));
                    }
                    offLineGoldPopup.SetActive(true);
                }
                else
                {
                    // Short absences are credited at once and the timer is cleared.
                    for (int i = 0; i < FactoryManager.Instance.factoryMachines.Length; i++)
                    {
                        FactoryManager.Instance.factoryMachines[i].AddOfflineTime((float)secondsOffline);
                    }
                    trackingService.UpdateObject(ServiceCenter.Instance.playerData.material);
                    ServiceCenter.Instance.playerData.factoryOfflineTimer = "";
                }
            }
            else
            {
                // Outside the popup conditions, the full time is credited at once and the timer is
                // cleared.
                for (int i = 0; i < FactoryManager.Instance.factoryMachines.Length; i++)
                {
                    FactoryManager.Instance.factoryMachines[i].AddOfflineTime((float)secondsOffline);
                }
                trackingService.UpdateObject(ServiceCenter.Instance.playerData.material);
                ServiceCenter.Instance.playerData.factoryOfflineTimer = "";
            }
        }
    }

    private void ShowMaterialFlyFx(double secondsOffline)
    {
        // show item
        for (int i = 0; i < FactoryManager.Instance.factoryMachines.Length; i++)
        {
            if(FactoryManager.Instance.factoryMachines[i].GetOfflineResult((float)secondsOffline) > 0)
            {
                // Range with int bounds excludes the maximum, so each producing material spawns 3,
                // 4 or 5 icons.
                int count = UnityEngine.Random.Range(3, 6);
                for (int j = 0; j < count; j++)
                {
                    var spawn = Instantiate(materialImages[i]);
                    spawn.SetActive(true);
                    spawn.transform.SetParent(transform);
                    spawn.transform.position = materialImages[i].transform.position;
                    spawn.GetComponent<NativeSizeScale>().maxSize *= 0.5f;
                    float forceJump = UnityEngine.Random.Range(0.75f, 2f);
                    // Five of the ten values from 0 to 9 are even, so about half the icons arc
                    // with a negative jump power.
                    if(UnityEngine.Random.Range(0, 10) % 2 == 0){forceJump *= -1;}
                    float delay = UnityEngine.Random.Range(0f, 0.6f);
                    spawn.transform.DOJump(FactorySceneUI.Instance.storageText.transform.position, forceJump, 1, 1).SetDelay(delay);
                    // The jump lasts 1 second after its delay, so each copy is destroyed 0.05
                    // seconds after it lands.
                    Destroy(spawn, 1.05f + delay);
                }
            }
        }
        // The storage sound plays 0.8 seconds after the effect starts, regardless of the
        // individual icon delays.
        DG.Tweening.DOTween.Sequence().AppendInterval(0.8f).AppendCallback(() =>
        {
            SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.storageSound);
        });
    }
}
