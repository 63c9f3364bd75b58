using System;
using UnityEngine;

/// <summary>
/// The three map orders, whether each was cancelled, and where each marker stands.
/// </summary>
[Serializable]
public class MapOrderData
{
    public FactoryOrderData order1Data = new FactoryOrderData();
    public FactoryOrderData order2Data = new FactoryOrderData();
    public FactoryOrderData order3Data = new FactoryOrderData();
    public bool order1Cancelled;
    public bool order2Cancelled;
    public bool order3Cancelled;
    public Vector3 vOrder1Position;
    public Vector3 vOrder2Position;
    public Vector3 vOrder3Position;
    public string timeRemaining = "";
    public int currentOrder;
}
