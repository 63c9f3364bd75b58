/*
 * Stores an editor-created list of decor orders. Each order has an id, a room name, a theme index,
 * a gem amount, a customer id defaulting to 1, a description and decor materials, and each
 * material names a decor with an eight-entry factor array.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is Scriptable Object for LEVEL DECOR.
/// </summary>
[CreateAssetMenu(fileName = "OrderDecorScriptable", menuName = "Inventory/Order Decor Scriptable", order = 1)]
public class OrderDecorScriptable : ScriptableObject
{
    public List<OrderDecor> orderDecors = new List<OrderDecor>();
}

[System.Serializable]
public class OrderDecor
{
    public int id;
    public string roomName;
    public int theme;
    public int gem;
    public int customerID = 1;
    public string description;
    public DecorMaterial[] decors;
}

[System.Serializable]
public class DecorMaterial
{
    public string decor;
    public int[] factors= new int[8];
}
