using System;
using System.Collections.Generic;

/// <summary>
/// An order: customerId is 1-based; its tasks are the decor items to craft.
/// </summary>
[Serializable]
public class FactoryOrderData
{
    public int id;
    public int customerId;
    public int gem;
    public int houseValue;
    public int theme;
    public int map;
    public double coin;
    public string roomName = "";
    public string description = "";
    public string booster = "";
    public bool shipping;
    public List<FactoryOrderTaskData> factoryOrderTaskDatas = new List<FactoryOrderTaskData>();
}
