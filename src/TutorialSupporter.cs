/*
 * Binds the steps of an in-game tutorial to scene objects and wires their Buttons so that clicks
 * drive the TutorialManager. Start hooks transforms already set on each step, or runs a step's
 * find callbacks with its array index. DoYouNeedMyTransform later resolves names and slash paths
 * against transforms passed in and stores the hits on the Step. Clicks either start
 * TutorialManager.NextStep as a coroutine on this component or call CheckPoint, and two lists plus
 * a set of flags keep each control to one listener. WhatStepYouNeedMyTransform reports which steps
 * refer to a transform, and the remaining public methods are step actions and string-parameter
 * predicates that act on other managers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;

/// <summary>
/// Every listener added here checks this == null first. Unity's overloaded equality makes that true
/// once the component is destroyed, so listeners left on longer-lived Buttons return without
/// touching the tutorial.
/// </summary>
public class TutorialSupporter : MonoBehaviour 
{

    /// <summary>
    /// Step data set on the component. GetStep and the Refind methods look steps up by their step
    /// field, not by array position. The find callbacks and the FindTutorial helpers instead take
    /// the array index, and the Refind methods convert a step number into that index before calling
    /// a helper.
    /// </summary>
    public Step[] steps; 


    bool bFirstUpdate = true;

    /// <summary>
    /// Transforms that already carry a NextStep listener. A control named by several steps, or
    /// offered several times, therefore gets one listener. That listener passes its own transform,
    /// which leaves TutorialManager to decide which step the click belongs to.
    /// </summary>
    List<Transform> nextStepTransforms = new List<Transform>();
    /// <summary>
    /// Transforms that already carry a CheckPoint click listener. This is kept apart from
    /// nextStepTransforms, so one control can hold both a NextStep listener and a CheckPoint
    /// listener.
    /// </summary>
    List<Transform> checkPointTransforms = new List<Transform>();

    //Tutorial check
    bool bAddedCustomerSayGoodListener = false;
    bool bAddedMaxSayNewOrderListener = false;
    /// <summary>
    /// Each flag is set once its helper has added a listener, and it stops later calls from adding
    /// another. bAddedAchievementListener is shared by the achievement check helper and the
    /// achievement follow helper.
    /// </summary>
    bool bAddedAchievementListener = false;
    bool bAddedMaxSayBoosterListener = false;

    bool bAddedFirstBoosterListener = false;
    bool bAddedLilySayUseGemListener = false;
 


    /// <summary>
    /// Set by the first Awake. Instance is null before that and again after that component's
    /// OnDestroy, so callers must not reach it earlier.
    /// </summary>
    private static TutorialSupporter _instance;
    public static TutorialSupporter Instance { get { return _instance; } }

    void Awake()
    {
        // A second supporter destroys its whole GameObject, not only the component, and returns
        // before it can take the slot.
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        _instance = this;
      
    }
 

    private void OnDestroy()
    {
        
        // Only the live instance clears the slot, so a destroyed duplicate leaves the first
        // supporter registered.
        if (_instance == this)
            _instance = null;
    }
     

    void Start()
    {
        // When the tutorial is done, no listeners are added and no find callbacks run.
        // TutorialManager.Instance must already exist by this Start.
        if (TutorialManager.Instance.IsDone)
            return;
        Debug.Log("Tutorial Supporter Start. This is safe work.");
        for (int i = 0; i < steps.Length; i++)
        {
            // Steps marked isActionFind hand their lookup to a callback, which receives the array
            // index i. They skip the direct follow, multi-check and find-check wiring in the else
            // branch.
            if (steps[i].isActionFind)
            {
                int step = i;
                if (steps[i].findTranformCallback != null)
                    steps[i].findTranformCallback.Invoke(step);
            }
            else
            {
                // Any exception thrown while wiring this step's follow control is swallowed, so
                // the remaining steps are still wired.
                try
                {
                    // newItem is declared inside the loop, so each delegate captures its own
                    // transform and not the last one seen.
                    Transform newItem = steps[i].transformToFollow;
                    if (newItem != null && !nextStepTransforms.Contains(newItem))
                    {
                        Button btn = newItem.GetComponent<Button>();
                        if (btn != null)
                        {
                            btn.onClick.AddListener(delegate
                            {
                                if (this == null)
                                    return;
                                // Clicks made while TutorialManager is processing are dropped, not
                                // queued, so a NextStep already running is never overlapped by a
                                // second one.
                                if (!TutorialManager.Instance.IsProcessing)
                                {
                                    // The coroutine runs on this component, so it stops if this
                                    // supporter is destroyed or its GameObject is deactivated.
                                    StartCoroutine(TutorialManager.Instance.NextStep(newItem));
                                }
                            });
                            nextStepTransforms.Add(newItem);
                        }

                    }
                }
                catch { }
                // Multi-check steps put a CheckPoint listener on every Button in
                // transformsToCheck. Null entries and transforms already in checkPointTransforms
                // are skipped.
                if (steps[i].isMultiCheck)
                {
                    for (int j = 0; j < steps[i].transformsToCheck.Length; j++)
                    {
                        Transform[] transforms = steps[i].transformsToCheck;
                        try
                        {
                            Transform newItem = transforms[j];
                            if (newItem != null && !checkPointTransforms.Contains(newItem))
                            {
                                Button btn = newItem.GetComponent<Button>();
                                if (btn != null)
                                {
                                    btn.onClick.AddListener(delegate
                                    {
                                        if (this == null)
                                            return;
                                        // Unlike the NextStep listeners, this call has no
                                        // IsProcessing guard, so check points are recorded even
                                        // while a step is being processed.
                                        TutorialManager.Instance.CheckPoint(newItem);
                                    });
                                    checkPointTransforms.Add(newItem);
                                }

                            }
                        }
                        catch { }
                    }
                }
                // The find-check callback also gets the array index and runs after the multi-check
                // loop. Transforms it appends to transformsToCheck are therefore not wired by that
                // loop; the FindTutorial check helpers add their own listeners.
                if (steps[i].isActionFindCheck)
                {
                    int step = i;
                    if (steps[i].findCheckpointCallback != null)
                        steps[i].findCheckpointCallback.Invoke(step);
                }
            }
        }
        Debug.Log("Tutorial Supporter Finish Start. This is safe work.");
    }

    void Update()
    {
        if (bFirstUpdate)
        {
            bFirstUpdate = false;
        }
    }

    /// <summary>
    /// Returns the first Step whose step field equals the number, or null when no step has it. The
    /// array index plays no part in the match.
    /// </summary>
    public Step GetStep(int step)
    {
        for (int i = 0; i < steps.Length; i++)
        {
            if (steps[i].step == step)
            {
                return steps[i];
            }

        }
        return null;
    }


    /// <summary>
    /// Given a transform, binds it to every step that names it and returns true when at least one
    /// binding was made. It returns false at once, binding nothing, when the tutorial is done.
    /// </summary>
    public bool DoYouNeedMyTransform(Transform t)
    {
        if (TutorialManager.Instance.IsDone)
            return false;
        bool result = false;
        for (int i = 0; i < steps.Length; i++)
        {
            Step step = steps[i];
            // Multi-name steps match t either by its exact name or by a path such as "name/child"
            // whose first segment is t's name. Each hit is stored in transformsToCheck at the same
            // index as its entry in namesToCheck.
            if (step.isMultiNameCheck)
            {
                // Keeps the two arrays parallel. When their lengths differ, the array is replaced
                // by an empty one of the right size, which drops earlier bindings, including
                // entries appended by the FindTutorial check helpers.
                if (step.transformsToCheck.Length != step.namesToCheck.Length)
                {
                    step.transformsToCheck = new Transform[step.namesToCheck.Length];
                }
                for (int j = 0; j < step.namesToCheck.Length; j++)
                {
                    string[] names = step.namesToCheck;
                    if (names[j] == t.name)
                    {
                        // Assigned on every match with no null check, so the latest transform with
                        // this name wins this slot.
                        step.transformsToCheck[j] = t;
                        try
                        {
                            if (!checkPointTransforms.Contains(t))
                            {
                                Button btn = t.GetComponent<Button>();
                                if (btn != null)
                                {
                                    btn.onClick.AddListener(delegate
                                    {
                                        if (this == null)
                                            return;
                                        TutorialManager.Instance.CheckPoint(t);
                                    });
                                    checkPointTransforms.Add(t);
                                }
                            }
                        }
                        catch { }
                        result = true;
                    }
                    else
                    {
                        // Split always yields at least one part. A name without '/' can't match
                        // here, because its only part equals the whole name, which already failed
                        // the exact comparison above.
                        string[] parts = names[j].Split(new char[] { '/' });
                        if (parts.Length > 0 && parts[0]== t.name)
                        {
                            // Strips the leading segment to get the path under t. For example,
                            // "Panel/Button/Icon" with t named "Panel" gives "Button/Icon" for
                            // Transform.Find.
                            string pathBelow = names[j].Replace(parts[0] + "/", "");
                            Transform titem = t.Find(pathBelow);
                            // Unity's implicit bool conversion is false for null and for destroyed
                            // objects, so only a live child is bound.
                            if (titem)
                            {
                                step.transformsToCheck[j] = titem;
                                try
                                {
                                    if (!checkPointTransforms.Contains(titem))
                                    {
                                        Button btn = titem.GetComponent<Button>();
                                        if (btn != null)
                                        {
                                            btn.onClick.AddListener(delegate
                                            {
                                                if (this == null)
                                                    return;
                                                TutorialManager.Instance.CheckPoint(titem);
                                            });
                                            checkPointTransforms.Add(titem);
                                        }

                                    }
                                }
                                catch { }
                                result = true;
                            }
                        }

                    }
                }
            }
            // Drag steps resolve their from and to controls the same way, by exact name or by a
            // path under t. Both get NextStep listeners, not CheckPoint listeners.
            if (step.isDrag)
            {
                //from 
                if (step.nameDragFrom == t.name)
                {
                    // Assigned without a null check, so a later matching transform replaces an
                    // earlier one.
                    step.transformDragFrom = t;
                    try
                    {
                        if (!nextStepTransforms.Contains(t))
                        {
                            Button btn = t.GetComponent<Button>();
                            if (btn != null)
                            {
                                btn.onClick.AddListener(delegate
                                {
                                    if (this == null)
                                        return;
                                    if (!TutorialManager.Instance.IsProcessing)
                                    {
                                        StartCoroutine(TutorialManager.Instance.NextStep(t));
                                    }
                                });
                                nextStepTransforms.Add(t);
                            }

                        }
                    }
                    catch { }
                    result = true;
                }
                else
                {
                    string[] parts = step.nameDragFrom.Split(new char[] { '/' });
                    if (parts.Length > 0 && parts[0] == t.name)
                    {
                        string pathBelow = step.nameDragFrom.Replace(parts[0] + "/", "");
                        Transform titem = t.Find(pathBelow);
                        if (titem)
                        {
                            step.transformDragFrom = titem;
                            try
                            {
                                if (!nextStepTransforms.Contains(titem))
                                {
                                    Button btn = titem.GetComponent<Button>();
                                    if (btn != null)
                                    {
                                        btn.onClick.AddListener(delegate
                                        {
                                            if (this == null)
                                                return;
                                            if (!TutorialManager.Instance.IsProcessing)
                                            {
                                                StartCoroutine(TutorialManager.Instance.NextStep(titem));
                                            }
                                        });
                                        nextStepTransforms.Add(titem);
                                    }

                                }
                            }
                            catch { }
                            result = true;
                        }
                    }

                }
                //to 
                if (step.nameDragTo == t.name)
                {
                    step.transformDragTo = t;
                    try
                    {
                        if (!nextStepTransforms.Contains(t))
                        {
                            Button btn = t.GetComponent<Button>();
                            if (btn != null)
                            {
                                btn.onClick.AddListener(delegate
                                {
                                    if (this == null)
                                        return;
                                    if (!TutorialManager.Instance.IsProcessing)
                                    {
                                        StartCoroutine(TutorialManager.Instance.NextStep(t));
                                    }
                                });
                                nextStepTransforms.Add(t);
                            }

                        }
                    }
                    catch { }
                    result = true;
                }
                else
                {
                    string[] parts = step.nameDragTo.Split(new char[] { '/' });
                    if (parts.Length > 0 && parts[0] == t.name)
                    {
                        string pathBelow = step.nameDragTo.Replace(parts[0] + "/", "");
                        Transform titem = t.Find(pathBelow);
                        if (titem)
                        {
                            step.transformDragTo = titem;
                            try
                            {
                                if (!nextStepTransforms.Contains(titem))
                                {
                                    Button btn = titem.GetComponent<Button>();
                                    if (btn != null)
                                    {
                                        btn.onClick.AddListener(delegate
                                        {
                                            if (this == null)
                                                return;
                                            if (!TutorialManager.Instance.IsProcessing)
                                            {
                                                StartCoroutine(TutorialManager.Instance.NextStep(titem));
                                            }
                                        });
                                        nextStepTransforms.Add(titem);
                                    }

                                }
                            }
                            catch { }
                            result = true;
                        }
                    }

                }

            }
            //allow move
            if (step.nameToAllowMove.Length > 0 && step.transformAllowMove == null)
            {
                // Allow-move binds only while transformAllowMove is still null, so the first match
                // is kept. No listener is added for it.
                if (step.nameToAllowMove == t.name)
                {
                    step.transformAllowMove = t;
                    result = true;
                }
                else
                {
                    string[] parts = step.nameToAllowMove.Split(new char[] { '/' });
                    if (parts.Length > 0 && parts[0] == t.name)
                    {
                        string pathBelow = step.nameToAllowMove.Replace(parts[0] + "/", "");
                        Transform titem = t.Find(pathBelow);
                        if (titem)
                        {
                            step.transformAllowMove = titem;
                            result = true;
                        }
                    }

                }
            }
            // Follow lookups try, in order, an exact name, a path that starts at t, and a path in
            // which t sits below named ancestors. Like allow-move, they bind only while
            // transformToFollow is still null.
            string findName = step.nameToFind;
            //follow the transform's position
            if (findName.Length > 0 && step.transformToFollow == null)
            {
                if (findName == t.name)
                {
                    step.transformToFollow = t;
                    try
                    {
                        if (!nextStepTransforms.Contains(t))
                        {
                            Button btn = t.GetComponent<Button>();
                            if (btn != null)
                            {
                                btn.onClick.AddListener(delegate
                                {
                                    if (this == null)
                                        return;
                                    if (!TutorialManager.Instance.IsProcessing)
                                    {
                                        StartCoroutine(TutorialManager.Instance.NextStep(t));
                                    }
                                    
                                });
                                nextStepTransforms.Add(t);
                            }
                            
                        }
                    }
                    catch { }
                    result = true;
                }
                else
                {
                    string[] parts = findName.Split(new char[] { '/' });
                    if (parts.Length > 0)
                    {
                        if (parts[0] == t.name)
                        {
                            string pathBelow = findName.Replace(parts[0] + "/", "");
                            Transform titem = t.Find(pathBelow);
                            if (titem)
                            {
                                step.transformToFollow = titem;
                                try
                                {
                                    if (!nextStepTransforms.Contains(titem))
                                    {
                                        Button btn = titem.GetComponent<Button>();
                                        if (btn != null)
                                        {
                                            btn.onClick.AddListener(delegate
                                            {
                                                if (this == null)
                                                    return;
                                                if (!TutorialManager.Instance.IsProcessing)
                                                {
                                                    StartCoroutine(TutorialManager.Instance.NextStep(titem));
                                                }
                                            });
                                            nextStepTransforms.Add(titem);
                                        }

                                    }
                                }
                                catch { }
                                result = true;
                            }
                        }
                        else
                        {
                            //find from parent
                            int index = findName.IndexOf(t.name + "/");
                            // index is where t.name plus "/" first appears in the path. The text
                            // before it, without its trailing slash, lists the ancestors that t's
                            // parents must match, nearest first.
                            if (index >= 0)
                            {
                                bool prefixMatches = true;
                                // For "Canvas/Panel/Button/Icon" and t named "Button", index is 13
                                // and the prefix is "Canvas/Panel". An index of 0 doesn't reach
                                // this branch, because a path starting with t's name was handled
                                // above.
                                string partPathName = findName.Substring(0, index > 0 ? index - 1 : 0);
                                Transform ancestor = t.parent;
                                // Each pass compares the last segment of the prefix with the next
                                // ancestor: first "Panel" against t.parent, then "Canvas" against
                                // its parent. If the parents run out before the prefix does, the
                                // loop ends with prefixMatches still true.
                                while (partPathName.Length > 0 && ancestor != null)
                                {
                                    int lastSlash = partPathName.LastIndexOf("/");
                                    if (lastSlash > -1 || partPathName.Length > 0)
                                    {
                                        if (ancestor.name != partPathName.Substring(lastSlash + 1))
                                        {
                                            prefixMatches = false;
                                            break;
                                        }
                                        // When no slash is left, lastSlash is -1 and the whole remaining
                                        // segment was just compared, so the prefix becomes empty
                                        // and the loop ends.
                                        partPathName = partPathName.Substring(0, lastSlash > -1 ? lastSlash : 0);
                                        ancestor = ancestor.parent;
                                    }
                                    else
                                    {
                                        prefixMatches = false;
                                        break;
                                    }
                                }
                                if (prefixMatches)
                                {
                                    // Skips t's name and the slash after it: 13 + 6 + 1 gives 20,
                                    // which leaves "Icon" to look up under t.
                                    string pathBelow = findName.Substring(index + t.name.Length + 1);
                                    Transform titem = t.Find(pathBelow);
                                    if (titem)
                                    {
                                        step.transformToFollow = titem;
                                        try
                                        {
                                            if (!nextStepTransforms.Contains(titem))
                                            {
                                                Button btn = titem.GetComponent<Button>();
                                                if (btn != null)
                                                {
                                                    btn.onClick.AddListener(delegate
                                                    {
                                                        if (this == null)
                                                            return;
                                                        if (!TutorialManager.Instance.IsProcessing)
                                                        {
                                                            StartCoroutine(TutorialManager.Instance.NextStep(titem));
                                                        }
                                                    });
                                                    nextStepTransforms.Add(titem);
                                                }

                                            }
                                        }
                                        catch { }
                                        result = true;
                                    }
                                }
                            }
                        }
                    }

                }
            }
        }
        return result;
    }

    /// <summary>
    /// Fills infos with one entry for each step that refers to t in any role. The list is always
    /// newly created and stays empty when the tutorial is done.
    /// </summary>
    public void WhatStepYouNeedMyTransform(Transform t, out List<TutorialStepTransformInfo> infos)
    {
        infos = new List<TutorialStepTransformInfo>();
        if (TutorialManager.Instance.IsDone)
            return;
        for (int i = 0; i < steps.Length; i++)
        {
            Step step = steps[i];
            int findstep = -1;
            int checkIndex = -1;
            bool findingfollow = false;
            bool finddragfrom = false;
            bool finddragto = false;
            bool findmove = false;
            // One step can hold t in several roles at once, so the flags are set independently and
            // all end up in one entry.
            if (step.transformToFollow == t)
            {
                findstep = step.step;
                findingfollow = true;
            }
            if (step.transformDragTo == t)
            {
                findstep = step.step;
                finddragto = true;
            }
            if (step.transformDragFrom == t)
            {
                findstep = step.step;
                finddragfrom = true;
            }
            if (step.transformAllowMove == t)
            {
                findstep = step.step;
                findmove = true;
            }
            if (step.transformsToCheck.Length > 0)
            {
                // Only the first slot that holds t is reported. nTransformCheck stays -1 when t is
                // not a check transform of this step.
                for (int j = 0; j < step.transformsToCheck.Length; j++)
                {
                    if (step.transformsToCheck[j] == t)
                    {
                        findstep = step.step;
                        checkIndex = j;
                        break;
                    }
                }
            }
            // A step whose step number is negative is never reported, because findstep uses -1 as
            // its not-found marker.
            if (findstep > -1)
            {
                TutorialStepTransformInfo info = new TutorialStepTransformInfo();
                info.step = findstep;
                info.nTransformCheck = checkIndex;
                info.isTransformFollow = findingfollow;
                info.isTransformDragTo = finddragto;
                info.isTransformDragFrom = finddragfrom;
                info.isMove = findmove;
                infos.Add(info);
            }
        }
    }

    public void ShowLevelUp()
    {
     
    }
    #region tutorial check call
    /// <summary>
    /// Used as a find-check callback with the array index i. It appends the PopupManager child to
    /// that step's transformsToCheck, creating the array or growing it by one: length 2 becomes 3,
    /// with t at index 2. Calling it again appends the same transform again.
    /// </summary>
    public void FindTutorialCustomerSayGoodTransformCheck(int i)
    {

        Transform t = PopupManager.Instance.transform.Find("TutorialCustomerSayGood");
        try 
        {
            if (t != null)
            {
                if (steps[i].transformsToCheck == null)
                {
                    steps[i].transformsToCheck = new Transform[1];
                }
                else
                {
                    Transform[] newT = new Transform[steps[i].transformsToCheck.Length + 1];
                    steps[i].transformsToCheck.CopyTo(newT, 0);
                    steps[i].transformsToCheck = newT;
                }
                steps[i].transformsToCheck[steps[i].transformsToCheck.Length - 1] = t;
                // The flag is set only when a Button was found, so a later call tries again when
                // the first one found none.
                if (bAddedCustomerSayGoodListener)
                    return;
                Button btn = t.GetComponent<Button>();
                if (btn != null)
                {
                    btn.onClick.AddListener(delegate
                    {
                        if (this == null)
                            return;
                        // Unlike the check listeners in Start and DoYouNeedMyTransform, these skip
                        // CheckPoint while TutorialManager is processing.
                        if (!TutorialManager.Instance.IsProcessing)
                        {
                            TutorialManager.Instance.CheckPoint(t);
                        }
                    });
                    bAddedCustomerSayGoodListener = true;
                }

            }
        }
        catch { }
    }
    /// <summary>
    /// Same pattern as the customer helper, for the child named TutorialMaxSayNewOrder and its own
    /// flag.
    /// </summary>
    public void FindTutorialMaxSayNewOrderTransformCheck(int i)
    {

        Transform t = PopupManager.Instance.transform.Find("TutorialMaxSayNewOrder");
        try 
        {
            if (t != null)
            {
                if (steps[i].transformsToCheck == null)
                {
                    steps[i].transformsToCheck = new Transform[1];
                }
                else
                {
                    Transform[] newT = new Transform[steps[i].transformsToCheck.Length + 1];
                    steps[i].transformsToCheck.CopyTo(newT, 0);
                    steps[i].transformsToCheck = newT;
                }
                steps[i].transformsToCheck[steps[i].transformsToCheck.Length - 1] = t;
                if (bAddedMaxSayNewOrderListener)
                    return;
                Button btn = t.GetComponent<Button>();
                if (btn != null)
                {
                    btn.onClick.AddListener(delegate
                    {
                        if (this == null)
                            return;
                        if (!TutorialManager.Instance.IsProcessing)
                        {
                            TutorialManager.Instance.CheckPoint(t);
                        }
                    });
                    bAddedMaxSayNewOrderListener = true;
                }

            }
        }
        catch { }
    }
    /// <summary>
    /// Gets the transform from AchievementPopup instead of PopupManager. It does nothing when the
    /// popup has no instance or returns null.
    /// </summary>
    public void FindTutorialAchievementTransformCheck(int i)
    {
        try 
        {
            if (AchievementPopup.Instance)
            {
                Transform t = AchievementPopup.Instance.GetAchievementTransform("ProduceMaterial1");
                if (t != null)
                {
                    if (steps[i].transformsToCheck == null)
                    {
                        steps[i].transformsToCheck = new Transform[1];
                    }
                    else
                    {
                        Transform[] newT = new Transform[steps[i].transformsToCheck.Length + 1];
                        steps[i].transformsToCheck.CopyTo(newT, 0);
                        steps[i].transformsToCheck = newT;
                    }
                    steps[i].transformsToCheck[steps[i].transformsToCheck.Length - 1] = t;
                    // This flag is shared with the follow helper below, so whichever of the two
                    // runs first decides whether this control gets a CheckPoint listener or a
                    // NextStep listener.
                    if (bAddedAchievementListener)
                        return;
                    Button btn = t.GetComponent<Button>();
                    if (btn != null)
                    {
                        btn.onClick.AddListener(delegate
                        {
                            if (this == null)
                                return;
                            if (!TutorialManager.Instance.IsProcessing)
                            {
                                TutorialManager.Instance.CheckPoint(t);
                            }
                        });
                        bAddedAchievementListener = true;
                    }

                }
            }


        }
        catch { }
    }
    /// <summary>
    /// Sets the step's follow target instead of appending a check transform. A click on it advances
    /// the tutorial through NextStep.
    /// </summary>
    public void FindTutorialAchievementTransformFollow(int i)
    {
        try
        {
            if (AchievementPopup.Instance)
            {
                Transform t = AchievementPopup.Instance.GetAchievementTransform("ProduceMaterial1");
                if (t != null)
                {
                    steps[i].transformToFollow = t;

                    if (bAddedAchievementListener)
                        return;
                    Button btn = t.GetComponent<Button>();
                    if (btn != null)
                    {
                        btn.onClick.AddListener(delegate
                        {
                            if (this == null)
                                return;
                            if (!TutorialManager.Instance.IsProcessing)
                            {
                                StartCoroutine(TutorialManager.Instance.NextStep(t));
                            }
                        });
                        bAddedAchievementListener = true;
                    }

                }
            }


        }
        catch { }
    }

    /// <summary>
    /// The PopupManager lookup sits inside the try here, so a missing PopupManager is caught as
    /// well. RefindMaxSayBoosterCheckPoint calls this again, which appends another copy of the
    /// transform.
    /// </summary>
    public void FindTutorialMaxSayBoosterTransformCheck(int i)
    {
        try 
        {
            Transform t = PopupManager.Instance.transform.Find("TutorialMaxSayBooster");
            if (t != null)
            {
                if (steps[i].transformsToCheck == null)
                {
                    steps[i].transformsToCheck = new Transform[1];
                }
                else
                {
                    Transform[] newT = new Transform[steps[i].transformsToCheck.Length + 1];
                    steps[i].transformsToCheck.CopyTo(newT, 0);
                    steps[i].transformsToCheck = newT;
                }
                steps[i].transformsToCheck[steps[i].transformsToCheck.Length - 1] = t;
                if (bAddedMaxSayBoosterListener)
                    return;
                Button btn = t.GetComponent<Button>();
                if (btn != null)
                {
                    btn.onClick.AddListener(delegate
                    {
                        if (this == null)
                            return;
                        if (!TutorialManager.Instance.IsProcessing)
                        {
                            TutorialManager.Instance.CheckPoint(t);
                        }
                    });
                    bAddedMaxSayBoosterListener = true;
                }

               
            }
        }
        catch { }
    }
    /// <summary>
    /// Takes the follow target from BoosterPopup. RefindBoosterFollow calls it again, which
    /// replaces the target but adds no second listener.
    /// </summary>
    public void FindTutorialFirstBoosterTransformFollow(int i)
    {
        try
        {
            if (BoosterPopup.Instance)
            {
                Transform t = BoosterPopup.Instance.GetTutorialFirstBooster();
                if (t != null)
                {
                    steps[i].transformToFollow = t;

                    if (bAddedFirstBoosterListener)
                        return;
                    Button btn = t.GetComponent<Button>();
                    if (btn != null)
                    {
                        btn.onClick.AddListener(delegate
                        {
                            if (this == null)
                                return;
                            if (!TutorialManager.Instance.IsProcessing)
                            {
                                StartCoroutine(TutorialManager.Instance.NextStep(t));
                            }
                        });
                        bAddedFirstBoosterListener = true;
                    }

                    
                }
            }
        }
        catch { }
    }
    /// <summary>
    /// Same pattern as the customer helper, for the child named TutorialLilySayUseGem and its own
    /// flag.
    /// </summary>
    public void FindTutorialLilySayUseGemTransformCheck(int i)
    {

        Transform t = PopupManager.Instance.transform.Find("TutorialLilySayUseGem");
        try 
        {
            if (t != null)
            {
                if (steps[i].transformsToCheck == null)
                {
                    steps[i].transformsToCheck = new Transform[1];
                }
                else
                {
                    Transform[] newT = new Transform[steps[i].transformsToCheck.Length + 1];
                    steps[i].transformsToCheck.CopyTo(newT, 0);
                    steps[i].transformsToCheck = newT;
                }
                steps[i].transformsToCheck[steps[i].transformsToCheck.Length - 1] = t;
                if (bAddedLilySayUseGemListener)
                    return;
                Button btn = t.GetComponent<Button>();
                if (btn != null)
                {
                    btn.onClick.AddListener(delegate
                    {
                        if (this == null)
                            return;
                        if (!TutorialManager.Instance.IsProcessing)
                        {
                            TutorialManager.Instance.CheckPoint(t);
                        }
                    });
                    bAddedLilySayUseGemListener = true;
                }
            }
        }
        catch { }
    }
    #endregion

    #region utility for nextstep

    public void GoToHouseMap()
    {
        // Runs the scene change as a coroutine on this component, so the UI moves out before the
        // loading cover appears.
        StartCoroutine(UIBeforeLoadScene());
    }

    IEnumerator UIBeforeLoadScene()
    {
        string currentScene = SceneManager.GetActiveScene().name;
        PopupManager.Instance.MoveOutUI();
        // RoomSceneUI is touched only when the active scene is named RoomScene.
        if (currentScene == "RoomScene")
        {
            RoomSceneUI.Instance.MoveOutUI();
        }
        // WaitForSeconds counts scaled time, so a time scale of zero holds the loading cover back.
        yield return new WaitForSeconds(0.3f);
        PopupManager.Instance.ShowLoadingCover("HouseMapScene");
    }

    public void StartMusic()
    {
    }

    /// <summary>
    /// Converts a step number to its array index and reruns the helper for the first match. Nothing
    /// happens when no step has that number.
    /// </summary>
    public void RefindMaxSayBoosterCheckPoint(int step)
    {
        for (int i = 0; i < steps.Length; i++)
        {
            if (steps[i].step == step)
            {
                FindTutorialMaxSayBoosterTransformCheck(i);
                break;
            }
        }
    }
    /// <summary>
    /// Converts a step number to its array index, like the method above, and reruns the achievement
    /// check helper for the first match.
    /// </summary>
    public void RefindAchievementCheckPoint(int step)
    {
        for (int i = 0; i < steps.Length; i++)
        {
            if (steps[i].step == step)
            {
                FindTutorialAchievementTransformCheck(i);
                break;
            }
        }
    }
    /// <summary>
    /// Converts a step number to its array index and reruns the booster follow helper for the first
    /// match.
    /// </summary>
    public void RefindBoosterFollow(int step)
    {
        for (int i = 0; i < steps.Length; i++)
        {
            if (steps[i].step == step)
            {
                FindTutorialFirstBoosterTransformFollow(i);
                break;
            }
        }
    }
    public void ZoomInTarget(Transform target)
    {

    }

    public void ShowStory()
    {
        FactorySceneUI.Instance.ShowStory();
    }

    public void CloseStory()
    {
        FactorySceneUI.Instance.CloseStory();
    }

    /// <summary>
    /// When TutorialManager.CheckCheckPoint returns true for the name, the item is not activated.
    /// Otherwise RoomSceneUI activates it.
    /// </summary>
    public void CheckActiveDecor(string itemName)
    {
        if (TutorialManager.Instance.CheckCheckPoint(itemName))
            return;
        RoomSceneUI.Instance.ActiveUIItem(itemName);
    }

    /// <summary>
    /// Turns order generation on and shows the buy button of each locked machine. The loop starts
    /// at 1, so machine 0's button is never shown here. It indexes machineStorage.unlocked by
    /// machine index, so that array needs at least as many entries as factoryMachines.
    /// </summary>
    public void SetCanRandomOrder()
    {
        ServiceCenter.Instance.playerData.canGenerateOrder = true;
        FactorySceneUI.Instance.CanGenerateOrder();
        for (int i = 1; i < FactoryManager.Instance.factoryMachines.Length; i++)
        {
            if (!ServiceCenter.Instance.playerData.machineStorage.unlocked[i])
            {
                FactoryManager.Instance.factoryMachines[i].buyMachineButton.gameObject.SetActive(true);
            }
        }
    }
    public void SetEnableAchievement()
    {
        ServiceCenter.Instance.playerData.activeAchievement = true;
        StartCoroutine(FactorySceneUI.Instance.EnableAchievement());
    }
    public void PaintMachineNotice()
    {
        // Pulses the buy button of machine 1. After a 0.5 s delay it scales to 1.2 and back over
        // three 0.5 s yoyo loops, ending at 1.2 after 2 s in all. OnKill, which DOTween runs when
        // the finished tween is killed, then sets the scale back to one.
        FactoryManager.Instance.factoryMachines[1].buyMachineButton.transform.DOScale(1.2f, 0.5f).SetLoops(3, LoopType.Yoyo).OnKill(delegate { FactoryManager.Instance.factoryMachines[1].buyMachineButton.transform.localScale = Vector3.one; }).SetDelay(0.5f);
    }
    /// <summary>
    /// Returns true whatever param holds.
    /// </summary>
    public bool IsSkipStory(string param)
    {
        return true;
    }
    /// <summary>
    /// Like the other string predicates here, param is not read; the answer comes from
    /// FactorySceneUI.
    /// </summary>
    public bool IsOrder1Finish(string param)
    {
        return FactorySceneUI.Instance.IsOrder1Finish();
    }
    public bool IsOrder1AnyTaskHighlight(string param)
    {
        return FactorySceneUI.Instance.IsOrder1AnyTaskHighlight();
    }
    public bool IsViewOrder(string param)
    {
        return ServiceCenter.Instance.playerData.isViewOrder;
    }
    /// <summary>
    /// Always the opposite of IsViewOrder, read from the same player flag.
    /// </summary>
    public bool IsViewRandOrder(string param)
    {
        return !ServiceCenter.Instance.playerData.isViewOrder;
    }    

    /// <summary>
    /// Activates the PopupManager child when it is present. Any exception, including one from a
    /// missing PopupManager, is swallowed by the catch.
    /// </summary>
    public void ShowTutorialMaxSayBooster()
    {
        try
        {
            if (PopupManager.Instance.transform.Find("TutorialMaxSayBooster") != null)
            {
                PopupManager.Instance.transform.Find("TutorialMaxSayBooster").gameObject.SetActive(true);
            }
        }
        catch { }
    }

    public void ShowTutorialMaxSayNewOrder()
    {
        try
        {
            if (PopupManager.Instance.transform.Find("TutorialMaxSayNewOrder") != null)
            {
                PopupManager.Instance.transform.Find("TutorialMaxSayNewOrder").gameObject.SetActive(true);
            }
        }
        catch { }
    }

    /// <summary>
    /// Pulses the open-map button three times with no delay. The TUT2_Completed tracking event is
    /// sent at once, not when the tween ends.
    /// </summary>
    public void OpenMapNotice()
    {
        FactorySceneUI.Instance.openMapButton.transform.DOScale(1.2f,0.5f).SetLoops(3, LoopType.Yoyo).OnKill(delegate { FactorySceneUI.Instance.openMapButton.transform.localScale = Vector3.one; });

        ServiceCenter.Instance.AnalyticTracking(ServiceCenter.TRACKINGEVENTS.TUT2_Completed);
    }

    public void ShowTutorialLilySayUseGem()
    {
        try
        {
            if (PopupManager.Instance.transform.Find("TutorialLilySayUseGem") != null)
            {
                PopupManager.Instance.transform.Find("TutorialLilySayUseGem").gameObject.SetActive(true);
            }
        }
        catch { }
    }

    public void ShowTutorialCustomerSayGood()
    {
        try
        {
            if (PopupManager.Instance.transform.Find("TutorialCustomerSayGood") != null)
            {
                PopupManager.Instance.transform.Find("TutorialCustomerSayGood").gameObject.SetActive(true);
            }
        }
        catch { }
    }

    /// <summary>
    /// Pulses every decor entry and every TrashItem under RoomManager. Each item also gets a
    /// coroutine that restores its scale at 1.55 s, just after the three 0.5 s loops end at 1.5 s.
    /// </summary>
    public void DecorAndTrashNotice()
    {
        for (int i = 0; i < RoomSceneUI.Instance.decorContent.childCount; i++)
        {
            // Takes the first child of each decor entry, so every entry must have at least one
            // child.
            Transform item = RoomSceneUI.Instance.decorContent.GetChild(i).GetChild(0);
            // The starting scale is captured for each item, so OnKill and the reset coroutine
            // restore that value and not one.
            Vector3 vScale = item.localScale;

            // SetRelative adds the end value to the start, so a scale of (1,1,1) heads toward
            // about (2.01,2.01,2.01).
            item.DOScale(vScale*1.01f, 0.5f).SetRelative().SetLoops(3, LoopType.Yoyo).OnKill(delegate 
            {
                // Unity's equality makes a destroyed item compare equal to null, so an item
                // destroyed during the pulse is skipped.
                if (item != null)
                    item.localScale = vScale;
            });
            StartCoroutine(ResetDecorAndTrashNotice(item, vScale));
        }

        TrashItem[] trashItems = RoomManager.Instance.GetComponentsInChildren<TrashItem>();
        for (int i = 0; i < trashItems.Length; i++)
        {
            Transform item = trashItems[i].transform;
            
            // Trash items pulse to an absolute scale of 1.2 and are reset to one, whatever their
            // scale was before.
            item.DOScale(1.2f, 0.5f).SetLoops(3, LoopType.Yoyo).OnKill(delegate
            {
                if (item != null)
                    item.localScale = Vector3.one;
            });
            StartCoroutine(ResetDecorAndTrashNotice(item, Vector3.one));
        }
    }
    /// <summary>
    /// Restores the scale after the tweens end, whether or not they were killed. The null check
    /// covers items destroyed in the meantime.
    /// </summary>
    IEnumerator ResetDecorAndTrashNotice(Transform item, Vector3 vScale)
    {
        yield return new WaitForSeconds(1.55f);
        if (item != null)
            item.localScale = vScale;
    }

    #region machine
    /// <summary>
    /// Compares the current step's Item with its origin, zeroing only the current z. For example,
    /// origin (1,2,0) and position (1.3,2.4,5) give a distance of 0.5, which passes because the
    /// limit is inclusive.
    /// </summary>
    public bool IsPositionPerfect(string param)
    {
        try
        {
            Transform selectItem = TutorialManager.Instance.GetCurrentStepTransform();

            if (selectItem != null)
            {
                Item item = selectItem.GetComponent<Item>();
                if (item != null)
                {
                    Vector3 currentPos = item.transform.position;
                    currentPos.z = 0f;
                    if ((item.GetOriginPosition() - currentPos).magnitude <= 0.5f)
                    {
                        return true;
                    }
                }
            }
        }
        catch { }

        // Also returned when there is no current transform or Item, or when any call throws.
        return false;
    }
    /// <summary>
    /// True when the current step's transform is inactive in the hierarchy. False when there is no
    /// current transform or a call throws.
    /// </summary>
    public bool IsTaskInactive(string param)
    {
        try
        {
            if (TutorialManager.Instance.GetCurrentStepTransform() != null)
                return !TutorialManager.Instance.GetCurrentStepTransform().gameObject.activeInHierarchy;
        }
        catch { }
        return false;
    }

    /// <summary>
    /// Same test as IsPositionPerfect, with the limit taken from value. On success it sets
    /// IsUntilCheckPass; it never clears it, so a later failed check leaves an earlier pass in
    /// place.
    /// </summary>
    public void TutorialCheckPositionPerfect(double value)
    {
        try
        {
            Transform selectItem = TutorialManager.Instance.GetCurrentStepTransform();

            if (selectItem != null)
            {
                Item item = selectItem.GetComponent<Item>();
                if (item != null)
                {
                    Vector3 currentPos = item.transform.position;
                    currentPos.z = 0f;
                    if ((item.GetOriginPosition() - currentPos).magnitude <= value)
                    {
                        TutorialManager.Instance.IsUntilCheckPass = true;
                    }
                }
            }
        }
        catch { }


        // Logged on every call, whether or not the check passed.
        Debug.Log("Check Position");
    }
    #endregion
    #endregion

}
