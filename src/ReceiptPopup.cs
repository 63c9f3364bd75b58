/*
 * Shows the payout receipt for the current room order and plays the reward animation when the
 * player claims it. ShowPopup reads the order's coin and gem amounts from RoomSceneUI. It counts
 * finished decor and trash tasks by checking which marker objects are active, and it adds a
 * percentage bonus for each. ClaimOrder passes the claim to RoomSceneUI, disables both buttons and
 * launches flying coin and gem effects; after the celebration animation it hides the popup.
 * ClosePopup leaves without claiming and re-enables the room's claim button.
 */
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class ReceiptPopup : MonoBehaviour
{
    public GameObject ongoingText;
    public GameObject completedText;

    public Text amountCoinText;
    public Text amountGemText;
    public Text bonusCoinText;
    public Text bonusGemText;
    public Text sumCoinText;
    public Text sumGemText;
    public Transform[] decorTasks;
    public Transform[] trashTasks;
    public GameObject[] orderPositionCheckSafes;
    public Text[] orderBonusChecks;
    public Button backButton;
    public Button getPaidButton;

    public PowerBar pieceBonusBar;
    public PowerBar trashBonusBar;

    public SkeletonGraphic lily;

    public Transform targetCoin;
    public Transform targetGem;
    public GameObject fxCoinFly;
    public GameObject fxGemFly;

    public static ReceiptPopup Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// Marks a duplicate destroyed in Awake so that its OnDestroy leaves the static instance
    /// untouched.
    /// </summary>
    private bool bSkipDestroy;
    private static ReceiptPopup _instance;

    private void Awake()
    {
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

    public void ShowPopup()
    {
        gameObject.SetActive(true);
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
        // Reset to the origin because IsShowing treats the popup as visible only when it sits
        // there.
        transform.localPosition = Vector3.zero;
        // Re-enabled here because ClaimOrder disables both buttons and only hides the popup
        // afterwards.
        getPaidButton.interactable = true;
        backButton.interactable = true;

        // The threshold is just under 1 so that a full bar still counts despite float rounding.
        if (pieceBonusBar.bar.fillAmount > 0.999f && trashBonusBar.bar.fillAmount > 0.999f)
        {
            completedText.SetActive(true);
            ongoingText.SetActive(false);
        }
        else
        {
            completedText.SetActive(false);
            ongoingText.SetActive(true);
        }

        FactoryOrderData factoryOrderData = RoomSceneUI.Instance.GetCurrentFactoryOrderData();
        if (factoryOrderData != null)
        {
            double factoryOrderCoin = factoryOrderData.coin;
            int factoryOrderGem = factoryOrderData.gem;

            int decorTask = 0;
            // A decor task counts as done when its check marker is active in the hierarchy.
            for (int i = 0; i < orderPositionCheckSafes.Length; i++)
            {
                if (orderPositionCheckSafes[i].activeInHierarchy)
                {
                    decorTask++;
                }
            }

            int trashTask = 0;
            for (var i = 0; i < trashTasks.Length; i++)
            {
                // The loop also writes the per-task bonus label, so every trash row shows the
                // current bonus whether or not that task is done.
                trashTasks[i].transform.Find("BonusCheck").GetChild(0).GetComponent<Text>().text =
                    "+" + RoomSceneUI.Instance.trashTaskBonus.ToString("0.0") + "%";
                if (trashTasks[i].transform.Find("BonusCheck").gameObject.activeInHierarchy)
                {
                    trashTask++;
                }
            }

            float totalDecorPercent = decorTask * RoomSceneUI.Instance.decorTaskBonus;
            float totalTrashPercent = trashTask * RoomSceneUI.Instance.trashTaskBonus;

            // Example: 2 decor tasks at 5% and 1 trash task at 2.5% give 12.5%. An order of 1000
            // coins then gets 125 bonus coins, and 20 gems give 20 * 12.5 * 0.01 = 2.5, which the
            // int cast truncates to 2.
            double coinBonus = factoryOrderCoin * (totalDecorPercent + totalTrashPercent) * 0.01f;
            int gemBonus = (int)(factoryOrderGem * (totalDecorPercent + totalTrashPercent) * 0.01f);

            double totalCoin = factoryOrderCoin + coinBonus;
            int totalGem = factoryOrderGem + gemBonus;

            amountCoinText.text = RoomSceneUI.Instance.template.ParseToString(factoryOrderCoin);
            amountGemText.text = factoryOrderGem.ToString();
            bonusCoinText.text = "+" + RoomSceneUI.Instance.template.ParseToString(coinBonus) + " ("
                                 + (totalDecorPercent + totalTrashPercent).ToString("0.0") + "%)";
            bonusGemText.text = "+" + gemBonus.ToString() + " ("
                                + (totalDecorPercent + totalTrashPercent).ToString("0.0") + "%)";
            sumCoinText.text = RoomSceneUI.Instance.template.ParseToString(totalCoin);
            sumGemText.text = totalGem.ToString();
        }
    }

    public void ClosePopup()
    {
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
        gameObject.SetActive(false);
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
        if (!TutorialManager.Instance.IsDone)
        {
            ServiceCenter.Instance.AnalyticTracking(Step.TUTORIALTRACKINGEVENTS.Tutorial2_13);
        }

        RoomSceneUI.Instance.orderClaimButton.interactable = true;
    }

    public bool IsShowing()
    {
        if (gameObject.activeInHierarchy)
        {
            // Being active is not enough; the popup must also sit at, or very near, its shown
            // position.
            return transform.localPosition.magnitude < 0.1f;
        }

        return false;
    }

    public void GetPaidClose()
    {
        gameObject.SetActive(false);
    }

    public void ClaimOrder()
    {
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);

        if (!TutorialManager.Instance.IsDone)
        {
            ServiceCenter.Instance.AnalyticTracking(Step.TUTORIALTRACKINGEVENTS.Tutorial2_12);
        }

        RoomSceneUI.Instance.ClaimOrder();

        getPaidButton.interactable = false;
        backButton.interactable = false;

        // Random.Range with ints excludes the upper bound, so 10 to 14 steps are run.
        int step = Random.Range(10, 15);
        for (int i = 0; i < step; i++)
        {
            if (RoomSceneUI.Instance.GetCurrentFactoryOrderData().coin > 0)
            {
                GameObject fxCoin = Instantiate(fxCoinFly);
                fxCoin.SetActive(true);
                fxCoin.transform.SetParent(RoomSceneUI.Instance.transform);
                fxCoin.transform.position = getPaidButton.transform.position;
                fxCoin.transform.localScale = Vector3.one;

                float jumpPower = Random.Range(0.75f, 2f);
                float delayTime = Random.Range(0f, 0.6f);
                // Each coin jumps once over one second after a random delay of up to 0.6 s;
                // Destroy waits 1.05 s plus that delay so the jump finishes first.
                fxCoin.transform.DOJump(targetCoin.position, jumpPower, 1, 1.0f).SetDelay(delayTime);
                Destroy(fxCoin, 1.05f + delayTime);
            }

            // Gems use only the first half of the steps, for example 6 of 13, so fewer gems fly
            // than coins.
            if (RoomSceneUI.Instance.GetCurrentFactoryOrderData().gem > 0 && i < step / 2)
            {
                GameObject fxGem = Instantiate(fxGemFly);
                fxGem.SetActive(true);
                fxGem.transform.SetParent(RoomSceneUI.Instance.transform);
                fxGem.transform.position = getPaidButton.transform.position;
                fxGem.transform.localScale = Vector3.one;

                float jumpPower = Random.Range(0.75f, 2f);
                // A negative power flips the arc, so gems jump downward while coins jump upward.
                jumpPower *= -1;
                float delayTime = Random.Range(0f, 0.6f);
                fxGem.transform.DOJump(targetGem.position, jumpPower, 1, 1.0f).SetDelay(delayTime);
                Destroy(fxGem, 1.05f + delayTime);
            }
        }

        // The sounds are timed to the one-second jump duration.
        DOTween.Sequence()
            .AppendInterval(1.0f)
            .AppendCallback(() =>
            {
                SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.getCoinSound);
                SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.getGemSound);
            });

        lily.transform.localPosition = Vector3.zero;
        lily.AnimationState.SetAnimation(0, "hura", true);

        // After 1.667 s the character returns to idle and the popup hides; the buttons stay
        // disabled until the next ShowPopup.
        DOTween.Sequence()
            .AppendInterval(1.667f)
            .AppendCallback(() =>
            {
                lily.AnimationState.SetAnimation(0, "idle", true);
                GetPaidClose();
            });
    }
}
