/*
 * Shows a booster popup with two lists: boosters that are currently running, each counting down to
 * an end time, and boosters the player owns, grouped by id with a use button. ShowPopup rebuilds
 * both lists from the player's usingBoosters and haveBoosters. It reuses existing row objects by
 * index and destroys any extras. Update then ticks the running rows every frame and drops expired
 * entries from usingBoosters together with their rows. Using an owned booster either pays out gold
 * at once or adds or extends a running entry; it then removes the booster from haveBoosters and
 * calls ShowPopup again to redraw.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class BoosterPopup : MonoBehaviour
{
    public BoosterScriptable boosterScriptable;
    public GameObject boosterItemPref;
    public GameObject usingBoosterItemPref;
    /// <summary>
    /// Holds one row per usingBoosters entry, in list order. A row's name is the booster id, or
    /// id+++n for the n-th copy of the same id, and Update reads that name.
    /// </summary>
    public Transform usingBoosterContent;
    /// <summary>
    /// Child 0 is kept and never reused as a row, so owned-booster rows start at child 1, one per
    /// distinct id.
    /// </summary>
    public Transform haveBoosterContent;
    public Text noBoosterText;
    /// <summary>
    /// Confirmation panel opened by a row's use button. valueText carries its message, and
    /// directUseButton's listener is replaced each time the panel opens.
    /// </summary>
    public GameObject directUsePopup;
    public Text valueText;
    public Button directUseButton;
    private Transform firstChild;
    private TrackingService trackingService;
    /// <summary>
    /// Set on a duplicate instance so that its OnDestroy leaves the shared _instance and the gold
    /// tracking untouched.
    /// </summary>
    private bool bSkipDestroy = false;
    static BoosterPopup _instance;

    public static BoosterPopup Instance { get { return _instance; } }

    void Awake()
    {
        // A second BoosterPopup destroys its own game object, and the first one stays as Instance.
        if (_instance != null && _instance != this)
        {
            bSkipDestroy = true;
            Destroy(this.gameObject);
        }
        else
        {
            _instance = this;
        }
    }

    private void Start()
    {
        // Registers UpdateGold for gold changes; OnDestroy must remove the same delegate.
        trackingService = ServiceCenter.Instance.GetService<TrackingService>();
        trackingService.AddTracking(ServiceCenter.Instance.playerData.gold, UpdateGold);
    }

    private void Update()
    {
        // Walks the running rows each frame. i is stepped back after a removal because the next
        // row moves into slot i.
        for (int i = 0; i < usingBoosterContent.childCount; i++)
        {
            Transform child = usingBoosterContent.GetChild(i);

            // Only the first row for an id counts down. Later copies wait under an id+++n name
            // until the row before them expires.
            if (child.name.Contains("+++"))
                continue;

            // TimerHide holds the absolute end time as text, set from BoosterData.timeRemaining in
            // ShowPopup, so the remaining time is recomputed from the clock each frame.
            Text timerText = child.Find("TimerHide").GetComponent<Text>();

            TimeSpan diff = DateTime.Parse(timerText.text) - DateTime.Now;
            if (diff.TotalSeconds <= 0)
            {
                string boosterId = child.name;
                // Removes the first usingBoosters entry with this id, which matches the row that
                // carries the plain id name.
                for (int j = 0; j < ServiceCenter.Instance.playerData.usingBoosters.Count; j++)
                {
                    if (ServiceCenter.Instance.playerData.usingBoosters[j].id == boosterId)
                    {
                        ServiceCenter.Instance.playerData.usingBoosters.RemoveAt(j);
                        break;
                    }
                }

                // Gives the next copy of the same id (named id+++n) its plain name so it starts
                // counting down on a later frame.
                for (int j = i + 1; j < usingBoosterContent.childCount; j++)
                {
                    if (usingBoosterContent.GetChild(j).name.StartsWith(boosterId + "+++"))
                    {
                        usingBoosterContent.GetChild(j).name = boosterId;
                        break;
                    }
                }

                // Destroy only takes effect at the end of the frame, so the row is also detached
                // at once; this drops it from childCount before i is decremented.
                Destroy(child.gameObject);
                child.transform.SetParent(null);
                i--;
            }
            else
            {
                // Shows the two largest units, or one when the smaller is zero. For example, 1 day
                // 3 hours gives "01d 03h", 2 hours 0 minutes gives "02h" and 45 seconds gives
                // "45s".
                string timeStr = "";
                if (diff.Days > 0)
                {
                    if (diff.Hours > 0)
                    {
                        timeStr = string.Format("{0:D2}d {1:D2}h", diff.Days, diff.Hours);
                    }
                    else
                    {
                        timeStr = string.Format("{0:D2}d", diff.Days);
                    }
                }
                else if (diff.Hours > 0)
                {
                    if (diff.Minutes > 0)
                    {
                        timeStr = string.Format("{0:D2}h {1:D2}m", diff.Hours, diff.Minutes);
                    }
                    else
                    {
                        timeStr = string.Format("{0:D2}h", diff.Hours);
                    }
                }
                else if (diff.Minutes > 0)
                {
                    if (diff.Seconds > 0)
                    {
                        timeStr = string.Format("{0:D2}m {1:D2}s", diff.Minutes, diff.Seconds);
                    }
                    else
                    {
                        timeStr = string.Format("{0:D2}m", diff.Minutes);
                    }
                }
                else
                {
                    timeStr = string.Format("{0:D2}s", diff.Seconds);
                }
                child.transform.Find("Timer").GetComponent<Text>().text = timeStr;
            }
        }
    }

    private void OnDestroy()
    {
        if (bSkipDestroy)
        {
            return;
        }

        // Clears the singleton and unregisters the gold callback that Start added.
        _instance = null;
        trackingService.RemoveTracking(ServiceCenter.Instance.playerData.gold, UpdateGold);
    }

    private void UpdateGold()
    {
    }

    /// <summary>
    /// Rebuilds both lists from player data. effect controls only the opening sound, and the
    /// use-button handlers pass false to redraw silently after a booster is spent.
    /// </summary>
    public void ShowPopup(bool effect = true)
    {
        gameObject.SetActive(true);

        if (effect)
        {
            SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
        }

        // With no running boosters, every row under usingBoosterContent is destroyed.
        if (ServiceCenter.Instance.playerData.usingBoosters.Count == 0)
        {
            noBoosterText.gameObject.SetActive(true);

            for (int i = usingBoosterContent.childCount - 1; i >= 0; i--)
            {
                Destroy(usingBoosterContent.GetChild(i).gameObject);
            }
        }
        else
        {
            noBoosterText.gameObject.SetActive(false);

            // Counts rows per id so the first copy gets the plain id name and later ones get
            // id+++2, id+++3 and so on. Update relies on this so that only the first copy ticks.
            Dictionary<string, int> copyCounts = new Dictionary<string, int>();

            for (int i = 0; i < ServiceCenter.Instance.playerData.usingBoosters.Count; i++)
            {
                BoosterData booster = ServiceCenter.Instance.playerData.usingBoosters[i];

                GameObject item = null;
                // Reuses the existing row at the same index and creates a new one only past the
                // end.
                if (i < usingBoosterContent.childCount)
                {
                    item = usingBoosterContent.GetChild(i).gameObject;
                }
                else
                {
                    item = Instantiate(usingBoosterItemPref);
                    item.transform.SetParent(usingBoosterContent);
                    item.transform.localScale = Vector3.one;
                }

                // Ids starting with Booster_1. and Booster_4. show their x multiplier in their own
                // text and outline colours; any other id shows no multiplier.
                if (booster.id.StartsWith("Booster_1."))
                {
                    item.transform.Find("xNumber").GetComponent<Text>().text = "x" + booster.x;
                    Color color = Color.white;
                    ColorUtility.TryParseHtmlString("#FFC400", out color);
                    item.transform.Find("xNumber").GetComponent<Text>().color = color;
                    ColorUtility.TryParseHtmlString("#890708", out color);
                    item.transform.Find("xNumber").GetComponent<Outline>().effectColor = color;
                }
                else if (booster.id.StartsWith("Booster_4."))
                {
                    item.transform.Find("xNumber").GetComponent<Text>().text = "x" + booster.x;
                    Color color = Color.white;
                    ColorUtility.TryParseHtmlString("#0093F5", out color);
                    item.transform.Find("xNumber").GetComponent<Text>().color = color;
                    ColorUtility.TryParseHtmlString("#0D1F8C", out color);
                    item.transform.Find("xNumber").GetComponent<Outline>().effectColor = color;
                }
                else
                {
                    item.transform.Find("xNumber").GetComponent<Text>().text = "";
                }

                string timeStr = "";

                // Splits dRemainingSeconds into whole hours and leftover minutes and shows only
                // the largest non-zero unit. For example, 5400 seconds is 90 minutes, which gives
                // hours 1 and minutes 30, so "01h"; 150 gives "02m"; 45 gives "45s".
                int hours = (int)(booster.dRemainingSeconds / 60) / 60;
                int minutes = (int)(booster.dRemainingSeconds / 60) - hours * 60;

                if (hours > 0)
                {
                    timeStr = string.Format("{0:D2}h", hours);
                }
                else if (minutes > 0)
                {
                    timeStr = string.Format("{0:D2}m", minutes);
                }
                else
                {
                    timeStr = string.Format("{0:D2}s", (int)(booster.dRemainingSeconds));
                }

                // TimerOrg shows the duration taken from dRemainingSeconds, while TimerHide stores
                // the end time for Update to parse.
                item.transform.Find("TimerOrg").GetComponent<Text>().text = timeStr;
                item.transform.Find("TimerHide").GetComponent<Text>().text = booster.timeRemaining;
                item.transform.Find("Image").GetComponent<Image>().sprite = GetBoosterSpriteByID(booster.id);
                if (copyCounts.ContainsKey(booster.id))
                {
                    copyCounts[booster.id] = copyCounts[booster.id] + 1;
                    item.name = booster.id + "+++" + copyCounts[booster.id];
                }
                else
                {
                    copyCounts.Add(booster.id, 1);
                    item.name = booster.id;
                }
            }

            // Destroys rows beyond the entry count, starting from the end so that lower indexes
            // stay valid.
            for (int i = usingBoosterContent.childCount - 1; i >= ServiceCenter.Instance.playerData.usingBoosters.Count; i--)
            {
                Destroy(usingBoosterContent.GetChild(i).gameObject);
            }
        }

        if (ServiceCenter.Instance.playerData.haveBoosters.Count == 0)
        {
            // With no owned boosters, every row except child 0 is destroyed.
            for (int i = haveBoosterContent.childCount - 1; i > 0; i--)
            {
                Destroy(haveBoosterContent.GetChild(i).gameObject);
            }
        }
        else
        {
            // firstBoosters keeps the first BoosterData seen for each id, in first-seen order; row i relies
            // on boosterCountList following the same insertion order.
            Dictionary<string, int> boosterCounts = new Dictionary<string, int>();
            List<BoosterData> firstBoosters = new List<BoosterData>();

            // Counts owned boosters per id and keeps the first BoosterData of each id; that entry
            // is the one its row shows and spends.
            for (int i = 0; i < ServiceCenter.Instance.playerData.haveBoosters.Count; i++)
            {
                BoosterData booster = ServiceCenter.Instance.playerData.haveBoosters[i];
                if (boosterCounts.ContainsKey(booster.id))
                {
                    boosterCounts[booster.id] = boosterCounts[booster.id] + 1;
                }
                else
                {
                    boosterCounts.Add(booster.id, 1);
                    firstBoosters.Add(booster);
                }
            }

            List<KeyValuePair<string, int>> boosterCountList =
            new List<KeyValuePair<string, int>>(boosterCounts);

            for (int i = 0; i < boosterCountList.Count; i++)
            {
                BoosterData booster = firstBoosters[i];

                GameObject item = null;
                // Row i sits at child i + 1 because child 0 is not a row.
                if (i + 1 < haveBoosterContent.childCount)
                {
                    item = haveBoosterContent.GetChild(i + 1).gameObject;
                }
                else
                {
                    item = Instantiate(boosterItemPref);
                    item.transform.SetParent(haveBoosterContent);
                    item.transform.localScale = Vector3.one;
                }

                string timeStr = "";

                int hours = (int)(booster.dRemainingSeconds / 60) / 60;
                int minutes = (int)(booster.dRemainingSeconds / 60) - hours * 60;

                if (hours > 0)
                {
                    timeStr = string.Format("{0:D2}h", hours);
                }
                else if (minutes > 0)
                {
                    timeStr = string.Format("{0:D2}m", minutes);
                }
                else
                {
                    timeStr = string.Format("{0:D2}s", (int)(booster.dRemainingSeconds));
                }

                item.transform.Find("Timer").GetComponent<Text>().text = timeStr;
                item.transform.Find("Image").GetComponent<Image>().sprite = GetBoosterSpriteByID(booster.id);


                if (booster.id.StartsWith("Booster_1."))
                {
                    item.transform.Find("xNumber").GetComponent<Text>().text = "x" + booster.x;
                    Color color = Color.white;
                    ColorUtility.TryParseHtmlString("#FFC400", out color);
                    item.transform.Find("xNumber").GetComponent<Text>().color = color;
                    ColorUtility.TryParseHtmlString("#890708", out color);
                    item.transform.Find("xNumber").GetComponent<Outline>().effectColor = color;
                }
                else if (booster.id.StartsWith("Booster_4."))
                {
                    item.transform.Find("xNumber").GetComponent<Text>().text = "x" + booster.x;
                    Color color = Color.white;
                    ColorUtility.TryParseHtmlString("#0093F5", out color);
                    item.transform.Find("xNumber").GetComponent<Text>().color = color;
                    ColorUtility.TryParseHtmlString("#0D1F8C", out color);
                    item.transform.Find("xNumber").GetComponent<Outline>().effectColor = color;
                }
                else
                {
                    item.transform.Find("xNumber").GetComponent<Text>().text = "";
                }

                // Shows how many entries of this id are owned; for example, three entries with one
                // id give "3 left".
                item.transform.Find("Number").GetComponent<Text>().text = "" + boosterCountList[i].Value + " left";

                Button useButton = item.transform.Find("UseButton").GetComponent<Button>();
                // Listeners are cleared first because rows are reused across ShowPopup calls and
                // would otherwise stack handlers.
                useButton.onClick.RemoveAllListeners();
                // The handler captures this id's first BoosterData, and that exact object is what
                // gets removed from haveBoosters when the booster is spent.
                useButton.onClick.AddListener(() =>
                {
                    SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.actionSound);

                    // directUse boosters pay gold at once instead of running. The payout is
                    // dRemainingSeconds times the current gold per second; for example, 3600
                    // seconds at 2.5 per second gives 9000.
                    if (booster.directUse)
                    {
                        directUsePopup.SetActive(true);
                        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);

                        double goldPerSec = FactorySceneUI.Instance.GetCurrentGoldPerSec();

                        string durationText = "";

                        // Uses the same unit choice as the row timers, worded as a question; for
                        // example, 150 seconds gives "02 minutes?".
                        int hoursLeft = (int)(booster.dRemainingSeconds / 60) / 60;
                        int minutesLeft = (int)(booster.dRemainingSeconds / 60) - hoursLeft * 60;

                        if (hoursLeft > 0)
                        {
                            durationText = string.Format("{0:D2} hours?", hoursLeft);
                        }
                        else if (minutesLeft > 0)
                        {
                            durationText = string.Format("{0:D2} minutes?", minutesLeft);
                        }
                        else
                        {
                            durationText = string.Format("{0:D2} seconds?", (int)(booster.dRemainingSeconds));
                        }

                        valueText.text = "You will get " + FactorySceneUI.Instance.templateList.ParseToString(booster.dRemainingSeconds * goldPerSec) + " coin for " + durationText;
                        directUseButton.onClick.RemoveAllListeners();
                        directUseButton.onClick.AddListener(() =>
                        {
                            // Uses the goldPerSec read when the panel opened, not the rate at the
                            // moment of confirming.
                            ServiceCenter.Instance.playerData.gold.value += booster.dRemainingSeconds * goldPerSec;
                            // Notifies trackingService so that callbacks registered for gold, such
                            // as UpdateGold, run.
                            trackingService.UpdateObject(ServiceCenter.Instance.playerData.gold);

                            CloseDirectUsePopup();

                            if (!TutorialManager.Instance.IsDone)
                            {
                                StartCoroutine(TutorialManager.Instance.NextStep(directUseButton.transform, false, false, 0));
                            }

                            // Removes the one spent instance, then redraws without sound so the
                            // count and rows reflect the change.
                            ServiceCenter.Instance.playerData.haveBoosters.Remove(booster);
                            ShowPopup(false);

                            // Increments only the first UseBoosterCard achievement entry.
                            for (int k = 0; k < ServiceCenter.Instance.playerData.achievements.Count; k++)
                            {
                                AchievementData achievement = ServiceCenter.Instance.playerData.achievements[k];

                                if (achievement.id == Achievement.AchievementType.UseBoosterCard.ToString())
                                {
                                    achievement.count++;
                                    break;
                                }
                            }

                            FactorySceneUI.Instance?.OnAchievementChanged();

                            ServiceCenter.Instance.AnalyticTracking("Use_" + booster.id);
                        });
                    }
                    else
                    {
                        directUsePopup.SetActive(true);
                        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
                        valueText.text = "Do you want to use this booster?";
                        directUseButton.onClick.RemoveAllListeners();
                        directUseButton.onClick.AddListener(() =>
                        {
                            // If the same id is already running, its end time is pushed later by
                            // this booster's duration instead of adding a second entry. For
                            // example, an end one hour ahead plus 1800 seconds ends ninety minutes
                            // ahead.
                            bool bisNew = true;
                            for (int j = 0; j < ServiceCenter.Instance.playerData.usingBoosters.Count; j++)
                            {
                                BoosterData usingBoosterData = ServiceCenter.Instance.playerData.usingBoosters[j];
                                if (usingBoosterData.id == booster.id)
                                {
                                    // timeRemaining is stored as DateTime text, so it is parsed
                                    // and then rewritten in the default string form.
                                    DateTime prev = DateTime.Parse(usingBoosterData.timeRemaining);
                                    DateTime next = prev.AddSeconds(booster.dRemainingSeconds);
                                    usingBoosterData.timeRemaining = next.ToString();
                                    bisNew = false;
                                    break;
                                }
                            }

                            if (bisNew)
                            {
                                // A new entry ends dRemainingSeconds from now and copies id, type
                                // and x so that ShowPopup and Update can draw it.
                                BoosterData newData = new BoosterData();
                                newData.id = booster.id;
                                DateTime now = DateTime.Now;
                                now = now.AddSeconds(booster.dRemainingSeconds);
                                newData.timeRemaining = now.ToString();
                                newData.dRemainingSeconds = booster.dRemainingSeconds;
                                newData.type = booster.type;
                                newData.x = booster.x;
                                ServiceCenter.Instance.playerData.usingBoosters.Add(newData);
                            }

                            CloseDirectUsePopup();

                            if (!TutorialManager.Instance.IsDone)
                            {
                                StartCoroutine(TutorialManager.Instance.NextStep(directUseButton.transform, false, false, 0));
                            }

                            ServiceCenter.Instance.playerData.haveBoosters.Remove(booster);
                            ShowPopup(false);

                            for (int k = 0; k < ServiceCenter.Instance.playerData.achievements.Count; k++)
                            {
                                AchievementData achievement = ServiceCenter.Instance.playerData.achievements[k];

                                if (achievement.id == Achievement.AchievementType.UseBoosterCard.ToString())
                                {
                                    achievement.count++;
                                    break;
                                }
                            }

                            FactorySceneUI.Instance?.OnAchievementChanged();

                            ServiceCenter.Instance.AnalyticTracking("Use_" + booster.id);
                        });
                    }
                });

                // The row name is the plain id, since this list has one row per id and needs no
                // +++ suffix.
                item.name = booster.id;
            }

            // Destroys rows past the last one used. The bound is > rather than >= because child 0
            // is not a row, so with two ids, children 1 and 2 stay.
            for (int i = haveBoosterContent.childCount - 1; i > boosterCountList.Count; i--)
            {
                Destroy(haveBoosterContent.GetChild(i).gameObject);
            }
        }
    }

    public bool IsShowing()
    {
        // activeInHierarchy is false when a parent is inactive, even if this object itself is
        // active.
        return gameObject.activeInHierarchy;
    }

    public void ClosePopup()
    {
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
        gameObject.SetActive(false);
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
    }

    public void CloseDirectUsePopup()
    {
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
        directUsePopup.SetActive(false);
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
    }

    /// <summary>
    /// Returns the sprite of the first entry with a matching id, or null when none matches.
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

    /// <summary>
    /// Returns the use button of the first owned-booster row, which is child 1 because child 0 is
    /// not a row; at least one row must exist.
    /// </summary>
    public Transform GetTutorialFirstBooster()
    {
        return haveBoosterContent.GetChild(1).Find("UseButton");
    }
}
