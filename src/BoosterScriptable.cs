/*
 * Holds an editor-created list of booster definitions: an id, an x value defaulting to 1, a
 * duration in seconds, a price, a sprite and two flags, with canBuy defaulting to true.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "BoosterScriptable", menuName = "Inventory/Booster Scriptable", order = 1)]
public class BoosterScriptable : ScriptableObject
{
    public List<Booster> boosters = new List<Booster>();
}

[System.Serializable]
public class Booster
{
    public string id = "";
    public int x = 1;
    [Tooltip("in seconds")]
    public int time;
    public int price;
    public Sprite sprite;
    public bool directUse;
    public bool canBuy = true;
}
