/*
 * Holds the data for one tutorial step as a serialized inspector entry. A step can point at
 * targets by Transform or by name. It can describe a drag between two points, list several objects
 * to check, set intervals and a timeout, and attach UnityEvent callbacks that report found indices
 * or values being checked. The class has no logic of its own, so what each flag means depends on
 * the code that reads it. Three small types are included: the CheckType enum, which chooses
 * whether all or any of the checks must pass, a tracking-event enum, and two serializable event
 * classes.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Lets Unity save Step instances and edit them in the inspector, for example in a list of steps.
/// </summary>
[System.Serializable]
public class Step
{
    //type find
    public int step;
    public int restartStep = 0;
    public Transform transformToFollow;
    public Transform[] transformsToCheck;
    public Transform transformDragFrom;
    public Transform transformDragTo;
    public Transform transformAllowMove;

    public string[] namesToCheck;
    public string nameToFind;
    public string nameDragFrom;
    public string nameDragTo;
    public string description;
    public string nameToAllowMove;
    public bool isNotUI;
    public bool isFreezeScreen;
    public bool isMarkFollow;
    public bool isClickToPass;
    public bool isFollowUntil;
    public bool isMarkCheckPoint;

    //type action
    public bool isActionFind;
    public bool isAction;
    //type drag
    public bool isDrag;
    public bool isMultiCheck;
    public bool isMultiNameCheck;

    public float timeout;
    public float dragInterval;
    public float checkInterval;
    /// <summary>
    /// Zero by default, so a followed target has no offset unless one is set.
    /// </summary>
    public Vector3 followOffset = Vector3.zero;

    public enum CheckType
    {
        ALL, //found all
        ANY, // found any one in list
    }

    public CheckType checkType;
    public UnityEvent callback;
    public FindTransformEvent findTranformCallback;
    public FindTransformEvent findCheckpointCallback;

    public UnityEvent checkIntervalCallback;
    public UntilCheckEvent checkBy;

    // Until value
    public double untilValue;
    public bool isWait;

    //tutorial final
    public bool isNoMask;
    public bool isCanSkip;
    
    public int gotoStep = 0;
    public string methodNameIf;
    public bool isActionFindCheck;
    /// <summary>
    /// Defaults to None, the first enum member, when a step does not set it.
    /// </summary>
    public TUTORIALTRACKINGEVENTS trackingEvent;

    public enum TUTORIALTRACKINGEVENTS
    {
        None,

        Tutorial0_Story1,
        Tutorial0_Story2,
        Tutorial0_Story3,

        Tutorial1_1,
        Tutorial1_2,
        Tutorial1_3,
        Tutorial1_4,
        Tutorial1_5,
        Tutorial1_6,
        Tutorial1_7,
        Tutorial1_8,
        Tutorial1_9,
        Tutorial1_10,
        Tutorial1_11,

        Tutorial2_1,
        Tutorial2_2,
        Tutorial2_3,
        Tutorial2_4,
        Tutorial2_5,
        Tutorial2_6,
        Tutorial2_7,
        Tutorial2_8,
        Tutorial2_9,
        Tutorial2_10,
        Tutorial2_11,
        Tutorial2_12,
        Tutorial2_13,
        Tutorial2_14,

        Tutorial3_1,
        Tutorial3_2,
        Tutorial3_3,
        Tutorial3_4,
        Tutorial3_5,
        Tutorial3_6,
        Tutorial3_7,
        Tutorial3_8,
        Tutorial3_9,
    }
}

/// <summary>
/// A concrete subclass, because the inspector cannot serialize a generic UnityEvent&lt;int&gt;
/// directly.
/// </summary>
[System.Serializable]
public class FindTransformEvent : UnityEvent<int>
{
}

/// <summary>
/// Same reason as FindTransformEvent, here carrying a double value.
/// </summary>
[System.Serializable]
public class UntilCheckEvent : UnityEvent<double>
{
}
