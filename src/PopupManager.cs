/*
 * A persistent UI manager that shows and hides panels with scale tweens and toggles tutorial
 * overlays and sound mutes. Awake keeps a single instance across scene loads, and any duplicate
 * destroys itself. Start registers UpdateGold with TrackingService for the player's gold, and
 * OnDestroy removes the gold and house-value tracking. ShowFx and HideFx both animate the first
 * child of the target object and kill each other's tweens, so they can be called in any order.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PopupManager : MonoBehaviour
{
    /// <summary>
    /// Set only on duplicates, so that their OnDestroy does not clear the live instance or remove
    /// its tracking.
    /// </summary>
    bool bSkipDestroy = false;

    private static PopupManager _instance;
    public static PopupManager Instance { get { return _instance; } }

    public TemplateList templateList;
    public GameObject tutorialBackground;
    public GameObject tutorialBackground2;
    public GameObject tutorialBackground3;

    public LoadingCover loadingCover;
    TrackingService trackingService;

    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            // Destroy takes effect at the end of the frame, so OnDestroy runs later and reads this
            // flag.
            bSkipDestroy = true;
            return;
        }
        else
        {
            _instance = this;
        }

        DontDestroyOnLoad(gameObject);
    }

    // Start is called before the first frame update
    void Start()
    {
        trackingService = ServiceCenter.Instance.GetService<TrackingService>();
        trackingService.AddTracking(ServiceCenter.Instance.playerData.gold, UpdateGold);
        UpdateGold();

        StartCoroutine(MoveInUI());
    }

    void OnDestroy()
    {
        if (bSkipDestroy)
        {
            return;
        }
        // Both trackings are removed here even though Start only adds gold.
        _instance = null;

        trackingService.RemoveTracking(ServiceCenter.Instance.playerData.gold, UpdateGold);
        trackingService.RemoveTracking(ServiceCenter.Instance.playerData.houseValue, UpdateHouseValue);
    }

    public void UpdateCustomerNumber()
    {
    }

    public void ShowLoadingCover(string sceneToLoad)
    {
        loadingCover.Show(sceneToLoad);
    }

    public void MuteMusic()
    {
        SoundManager.Instance.muteMusic = !SoundManager.Instance.muteMusic;
    }

    public void MuteSound()
    {
        SoundManager.Instance.muteSound = !SoundManager.Instance.muteSound;
    }

    void UpdateGold()
    {
    }

    void UpdateHouseValue()
    {
    }

    void UpdateEarning()
    {
    }

    /// <summary>
    /// Target must have at least one child, because child 0 is the panel that gets scaled.
    /// </summary>
    public void ShowFx(GameObject target)
    {
        var panel = target.transform.GetChild(0);
        panel.localScale = Vector3.zero;

        panel.DOKill();
        // Activated after the kill: killing a running HideFx deactivates target.
        target.SetActive(true);
        // OnKill also runs when the tween completes and auto-kills, or when HideFx kills it, so
        // the panel is left at scale 1 either way.
        panel.DOScale(1f, 0.5f).SetEase(Ease.OutBack).OnKill(() =>
        {
            panel.localScale = Vector3.one;
        });
    }

    public void HideFx(GameObject target)
    {
        var panel = target.transform.GetChild(0);
        panel.localScale = Vector3.one;

        panel.DOKill();
        // Completion and being killed both deactivate the target. As a result, a ShowFx that
        // interrupts this tween has to reactivate it afterwards.
        panel.DOScale(0f, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
        {
            target.SetActive(false);
        }).OnKill(() =>
        {
            target.SetActive(false);
        });
    }

    public void MoveOutUI()
    {
    }

    public IEnumerator MoveInUI()
    {
        yield return new WaitForSeconds(0.1f);

    }

    public void ShowTutorialBackground()
    {
        tutorialBackground.SetActive(true);

    }

    public void ShowTutorialTapText()
    {
        // Expects a child named "TapContinue". If it is missing, Find returns null and this line
        // throws.
        tutorialBackground.transform.Find("TapContinue").gameObject.SetActive(true);
    }



    public void ShowTutorialBackground2()
    {
        tutorialBackground2.SetActive(true);
    }

    public void HideTutorialBackground2()
    {
        tutorialBackground2.SetActive(false);
    }

    public void ShowTutorialTapText2()
    {
        tutorialBackground2.transform.Find("TapContinue").gameObject.SetActive(true);
    }

    public void ShowTutorialBackground3()
    {
        tutorialBackground3.SetActive(true);
    }
}
