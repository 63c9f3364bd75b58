/*
 * Serializable holder of an item id, a data string, a stored flag and adsPrice.
 */
using System;

[Serializable]
public class RoomItemData
{
    public string itemid = "";
    public string data = "";
    public bool stored;
    public int adsPrice;
}
