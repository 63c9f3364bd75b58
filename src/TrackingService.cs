using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Keeps one combined Action per tracked object. AddTracking merges callbacks, RemoveTracking
/// subtracts them, and UpdateObject invokes whatever remains.
/// </summary>
public class TrackingService : IService
{
    [SerializeField]
    private Dictionary<ITracking, Action> values = new Dictionary<ITracking, Action>();

    public void Init()
    {
        values = new Dictionary<ITracking, Action>();
    }

    public void AddTracking(ITracking _object, System.Action callBack)
    {
        if (values.ContainsKey(_object))
        {
            values[_object] += callBack;
            return;
        }
        values.Add(_object, callBack);

    }

    public void RemoveTracking(ITracking _object, System.Action callBack)
    {
        if (values.ContainsKey(_object))
        {
            // Removing the last callback leaves the key holding null, which UpdateObject checks.
            values[_object] -= callBack;
        }
    }

    public void UpdateObject(ITracking _object)
    {
        if (values.ContainsKey(_object))
        {
            Action a = values[_object];
            if (a != null) a();
        }
    }
}
