/*
 * Defines serializable item data: ItemID names an item by type plus two numbers and converts to
 * and from a "Type_id1.id2" string, ItemLevelSprite holds per-level sprites and numbers, and
 * ItemData holds one placed item's state. The two comparers sort items or transforms by descending
 * z position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ItemID
{
  public Item.ItemType itemType;
	
	public int id1 = 1;
	public int id2 = 1;

	/// <summary>
	/// Compares all three fields. A null argument throws NullReferenceException.
	/// </summary>
	public bool Equals(ItemID itemID)
	{
		if (itemType == itemID.itemType && id1 == itemID.id1 && id2 == itemID.id2)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Gives the form that Parse reads back. For example, id1 3 and id2 2 give "&lt;type&gt;_3.2".
	/// </summary>
	public string Tostring()
	{
		return itemType.ToString() + "_" + id1.ToString() + "." + id2.ToString();
	}

	/// <summary>
	/// Any exception returns false, such as a missing '_' or '.', an unknown enum name or a
	/// non-numeric id. Fields assigned before the failure keep their new values.
	/// </summary>
	public bool Parse(string sID)
	{
		try
		{
			Debug.Log("Try to parse item id. This is safe work.");
			string[] arrMainID = sID.Split('_');
			itemType = (Item.ItemType)Enum.Parse(typeof(Item.ItemType), arrMainID[0]);

			string[] arrSubID = arrMainID[1].Split('.');

			id1 = int.Parse(arrSubID[0]);
			id2 = int.Parse(arrSubID[1]);
		}
		catch
		{
			return false;
		}

		return true;
		
	}
}

[Serializable]
public class ItemLevelSprite
{
	public Sprite sprite;
	public Sprite sprite2;
	public int price;
	public int value;
	public int unlockValue;
	public int nLock = 1;

	public float buildTimer = 5;
}


[Serializable]
public class ItemData
{
  public int level;
  public bool flipX;
  public bool available;
  public int flower;

  public bool isBase;
  public bool isFollowBase;

  public Vector3 position = Vector3.zero;

	public List<int> prices = new List<int>();

	public string windowName = "";
	public string mainName = "";

}

public class ItemComparer : IComparer<Item>
{
	/// <summary>
	/// Null items sort after all non-null ones. Otherwise a higher z comes first, so z 5 precedes z
	/// 2.
	/// </summary>
	public int Compare(Item x, Item y) 
	{
		if (x == null) {
			if (y == null) {
				return 0;
			}

			return 1;
		}

		if (y == null) {
			return -1;
		}

		if (x.transform.position.z > y.transform.position.z) {
			return -1;
		}
		else if (x.transform.position.z < y.transform.position.z) {
			return 1;
		}
			
		return 0;
	}
}

public class TransformComparer : IComparer<Transform> 
{
	/// <summary>
	/// Sorts by descending z like ItemComparer. For example, z 3 comes before z 1.
	/// </summary>
	public int Compare(Transform x, Transform y) 
	{
		if (x.position.z > y.position.z) {
			return -1;
		}
		else if (x.position.z < y.position.z) {
			return 1;
		}

		return 0;
	}
}
