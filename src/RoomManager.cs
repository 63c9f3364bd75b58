/*
 * Acts as the single scene-wide manager for one room. Awake registers a static instance and
 * destroys any later copy. The manager holds the wall, floor and roof objects and several item
 * lists. Its main work is restacking the z depth of the items in roomCanLayerItems, so that one
 * item moves to the front or the back while the others keep their relative order. It also
 * activates a screenshot camera found at Start and clears trash entries in PlayerPrefs.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Serializable data for one kind of trash: its sprite, a spawn time, and whether it sits on the
/// floor or on a wall.
/// </summary>
[Serializable]
public class TrashType
{
    public Sprite image;

    public double spawnTime;

    public trashPlace place;

    public enum trashPlace
    {
        floor,
        wall
    }
}
public class RoomManager : MonoBehaviour
{
    /// <summary>
    /// Null until an instance has run Awake, and null again once that instance is destroyed.
    /// </summary>
    public static RoomManager Instance => _instance;

    private void Awake()
    {
        // Unity's == on a destroyed object compares equal to null, so a stale reference from a
        // destroyed manager is treated as free.
        if (_instance != null && _instance != this)
        {
            // This flag stops the duplicate's OnDestroy from clearing _instance, which still
            // belongs to the surviving manager.
            bSkipDestroy = true;
            Destroy(gameObject);
            return;
        }
        _instance = this;
    }

    private void OnEnable()
    {

    }

    private void Start()
    {
        var scene = SceneManager.GetActiveScene();
        // Only root objects are searched, and the first one whose tag matches wins. TakeScreenshot
        // depends on this having found one.
        foreach (var rootObject in scene.GetRootGameObjects())
        {
            if (rootObject.tag == "ScreenshotCamera")
            {
                screenshotCamera = rootObject;
                break;
            }
        }

        var width = Mathf.Abs((Camera.main.ScreenToWorldPoint(Vector2.zero) - Camera.main.transform.position).x * 2);
        var height = Mathf.Abs((Camera.main.ScreenToWorldPoint(Vector2.zero) - Camera.main.transform.position).y);

        StartCoroutine(IESetGridOnFloor());
    }

    private IEnumerator IESetGridOnFloor()
    {
        yield return new WaitForEndOfFrame();

        var screenWidth = Mathf.Abs(Camera.main.ScreenToWorldPoint(Vector2.zero).x);
        var screenHeight = (int)Camera.main.ScreenToWorldPoint(Vector2.zero).y;

        var listBase = roomItems.FindAll(x => x.isBase);
        if (listBase.Count > 0)
        {
            listBase = listBase.OrderBy(x => x.transform.position.y).ToList();
            var item = listBase[0];

            var viewSize = item.GetComponent<BoxCollider2D>().size.x > 30 ? bigRoomViewSize : smallRoomViewSize;

            if (screenHeight - item.transform.position.y < 0)
            {
                screenHeight = Mathf.CeilToInt(1 + item.GetComponent<BoxCollider2D>().size.y / 2) ;
            }
            else
            {
                screenHeight = Mathf.CeilToInt(item.GetComponent<BoxCollider2D>().size.y / 2);
            }
        }
    }

    // Update is called once per frame
    private void Update()
    {
    }

    private void OnDestroy()
    {
        if (bSkipDestroy) return;
        _instance = null;
    }

    private void OnApplicationFocus(bool hasFocus)
    {
    }

    /// <summary>
    /// Compares with ==, so only a value exactly equal to one of the five named members matches;
    /// any other value, including combined flags, returns null.
    /// </summary>
    public GameObject GetBaseByType(Base.BaseType type)
    {
        if (type == global::Base.BaseType.FRONTWALL)
            return frontWall;
        else if (type == global::Base.BaseType.FLOOR)
            return floor;
        else if (type == global::Base.BaseType.ROOF)
            return roof;
        else if (type == global::Base.BaseType.LEFTWALL)
            return leftWall;
        else if (type == global::Base.BaseType.RIGHTWALL)
            return rightWall;
        return null;
    }

    /// <summary>
    /// Treats BaseType as bit flags and collects every enum value whose bits are all set in type.
    /// For example, FLOOR | ROOF yields the floor and roof objects in enum declaration order. An
    /// enum value of zero, if one exists, always matches. A matched value with no mapped object
    /// adds a null entry.
    /// </summary>
    public List<GameObject> GetBasesByType(Base.BaseType type)
    {
        var bases = new List<GameObject>();
        foreach (Base.BaseType baseType in Enum.GetValues(typeof(Base.BaseType)))
        {
            if ((type & baseType) == baseType)
            {
                bases.Add(GetBaseByType(baseType));
            }
        }
        return bases;
    }

    private void CalculateOffTime(double offtime)
    {
    }

    public void RemoveTrashType(int idType, int idPos)
    {
        // Writes 0 under a key built from both ids; for example, idType 3 and idPos 1 give
        // "TrashType_3_1".
        PlayerPrefs.SetInt("TrashType_" + idType + "_" + idPos, 0);
    }

    public void TakeScreenshot()
    {
        screenshotCamera.SetActive(true);
    }

    /// <summary>
    /// Brings currentItem to the front (the lowest z), and each item that was in front of it moves
    /// back one slot. Trace with z values 1, 2, 3 and currentItem at 3: the first item takes 2, the
    /// second takes 3, and currentItem takes 1.
    /// </summary>
    public void ReZAllItems(Item currentItem)
    {
        // The list is walked backwards so that RemoveAt does not shift entries not yet visited;
        // destroyed items compare equal to null and are pruned.
        for (int j = roomCanLayerItems.Count - 1; j >= 0; j--)
        {
            if (roomCanLayerItems[j] == null)
            {
                roomCanLayerItems.RemoveAt(j);
                continue;
            }
        }

        if (roomCanLayerItems.Count > 1)
        {
            // The field is replaced by the sorted copy, so later code sees the list in ascending z
            // order.
            roomCanLayerItems = roomCanLayerItems.OrderBy(item => item.transform.position.z).ToList();
            float firstZvalue = roomCanLayerItems[0].transform.position.z;

            // If the two frontmost items share a z, currentItem would only tie with them. Lowering
            // it by 0.1 puts it strictly in front.
            if (Mathf.Abs(firstZvalue - roomCanLayerItems[1].transform.position.z) < Mathf.Epsilon)
                firstZvalue -= 0.1f;

            for (int i = 0; i < roomCanLayerItems.Count; i++)
            {
                if (roomCanLayerItems[i] == currentItem)
                {
                    Vector3 newZ = currentItem.transform.position;
                    newZ.z = firstZvalue;
                    currentItem.transform.position = newZ;
                    break;
                }

                if (i + 1 < roomCanLayerItems.Count)
                {
                    Vector3 newZ = roomCanLayerItems[i].transform.position;
                    newZ.z = roomCanLayerItems[i + 1].transform.position.z;
                    roomCanLayerItems[i].transform.position = newZ;
                }
            }


        }
    }

    /// <summary>
    /// Mirror of ReZAllItems that sends currentItem to the back (the highest z). Here the field
    /// itself is not reordered.
    /// </summary>
    public void ReZInverseAllItems(Item currentItem)
    {
        for (int j = roomCanLayerItems.Count - 1; j >= 0; j--)
        {
            if (roomCanLayerItems[j] == null)
            {
                roomCanLayerItems.RemoveAt(j);
                continue;
            }
        }

        if (roomCanLayerItems.Count > 1)
        {
            // listZ is a deferred OrderBy query. The foreach sorts once when it starts, but each
            // First, ElementAt and Count call sorts again using the z values at that moment.
            var listZ = roomCanLayerItems.OrderBy(item => -item.transform.position.z);
            float firstZvalue = listZ.First().transform.position.z;

            if (Mathf.Abs(firstZvalue - listZ.ElementAt(1).transform.position.z) < Mathf.Epsilon)
                firstZvalue += 0.1f;

            int i = 0;
            foreach (var item in listZ)
            {
                // i is increased before the comparison, so inside the loop it is the index of the
                // next item in the sorted order.
                i++;
                if (item == currentItem)
                {
                    Vector3 newZ = currentItem.transform.position;
                    newZ.z = firstZvalue;
                    currentItem.transform.position = newZ;
                    break;
                }

                if (i < listZ.Count())
                {
                    Vector3 newZ = item.transform.position;
                    newZ.z = listZ.ElementAt(i).transform.position.z;
                    item.transform.position = newZ;
                }
            }


        }
    }

    /// <summary>
    /// Returns the smallest z among the live items, or 0 when the list is empty.
    /// </summary>
    public float GetItemTopZ()
    {
        for (int j = roomCanLayerItems.Count - 1; j >= 0; j--)
        {
            if (roomCanLayerItems[j] == null)
            {
                roomCanLayerItems.RemoveAt(j);
                continue;
            }
        }

        if (roomCanLayerItems.Count > 0)
        {
            return roomCanLayerItems.OrderBy(item => item.transform.position.z).ToList()[0].transform.position.z;
        }
        return 0;
    }

    /// <summary>
    /// Returns the largest z among the live items, or 0 when the list is empty.
    /// </summary>
    public float GetItemBottomZ()
    {
        for (int j = roomCanLayerItems.Count - 1; j >= 0; j--)
        {
            if (roomCanLayerItems[j] == null)
            {
                roomCanLayerItems.RemoveAt(j);
                continue;
            }
        }

        if (roomCanLayerItems.Count > 0)
        {
            return roomCanLayerItems.OrderBy(item => -item.transform.position.z).ToList()[0].transform.position.z;
        }
        return 0;
    }

    IEnumerator CheckCloseDistance()
    {
        // Waits one frame before checking.
        yield return null;

        for (int i = roomCanLayerItems.Count - 1; i >= 0; i--)
        {
            if (roomCanLayerItems[i] == null)
            {
                roomCanLayerItems.RemoveAt(i);
                continue;
            }

            // Compares neighbours by list position, not by sorted z. When two are closer than
            // 0.01, the earlier one is pushed back by 0.01.
            if (i > 0 && Mathf.Abs(roomCanLayerItems[i].transform.position.z - roomCanLayerItems[i - 1].transform.position.z) < 0.01f)
            {
                Vector3 newZ = roomCanLayerItems[i - 1].transform.position;
                newZ.z += 0.01f;

                roomCanLayerItems[i - 1].transform.position = newZ;
            }
        }
    }

    /// <summary>
    /// Tests whether pos lies strictly inside the sprite's world bounds, with edges excluded.
    /// </summary>
    bool CheckPosInSprite(Vector2 pos, SpriteRenderer _spriteRenderer, bool isCheckFull)
    {
        float heightShare = 0.6f;
        Vector2 spriteSize = _spriteRenderer.bounds.size / 2;
        Vector2 spriteCentreLocation = _spriteRenderer.transform.position;

        // The partial check keeps only the lower 60% of the sprite. For a sprite 2 units tall
        // centred at y = 0, the half height becomes 0.6 and the centre drops to -0.4, so y must
        // lie between -1 and 0.2.
        if (!isCheckFull)
        {
            float centreDrop = spriteSize.y * (1 - heightShare);
            spriteSize.y = spriteSize.y * heightShare;

            spriteCentreLocation -= new Vector2(0, centreDrop);
        }

        if (pos.x < spriteCentreLocation.x + spriteSize.x && pos.x > spriteCentreLocation.x - spriteSize.x
                && pos.y > spriteCentreLocation.y - spriteSize.y && pos.y < spriteCentreLocation.y + spriteSize.y)
        {
            return true;
        }

        return false;
    }

    private void OnDrawGizmosSelected()
    {
    }

    // Variables
    public string roomID = "";
    public int maxFlowerInRoom = 8;
    public int maxPieceInRoom = 8;

    public GameObject frontWall;
    public GameObject floor;
    public GameObject roof;
    public GameObject leftWall;
    public GameObject rightWall;
    public GameObject flowerDecorItemPref;
    public Grid grid;
    public GameObject currentSelectHighlight;
    public GameObject currentSelectHighlightUI;

    private bool loadedData;

    GameObject screenshotCamera;
    bool bFirstUpdate = true;
    List<Item> hasPriceItems = new List<Item>();

    private int bigRoomViewSize = 32;
    private int smallRoomViewSize = 16;

    #region Singleton room manager
    [HideInInspector]
    public double lowestPrice = 5000;
    [HideInInspector]
    public List<Item> roomBaseItems = new List<Item>();
    /// <summary>
    /// Items whose z order is managed by the ReZ methods. Destroyed entries may remain until one of
    /// those methods prunes them.
    /// </summary>
    [HideInInspector]
    public List<Item> roomCanLayerItems = new List<Item>();
    [HideInInspector]
    public List<Item> roomItems = new List<Item>();
    [HideInInspector]
    public List<Item> roomFlowerItems = new List<Item>();

    SpriteRenderer spriteCheck;

    /// <summary>
    /// Backing field for Instance. It is set in Awake and cleared in OnDestroy unless bSkipDestroy
    /// is set.
    /// </summary>
    static RoomManager _instance;
    #endregion

    #region Destroy singleton
    /// <summary>
    /// Set only on a duplicate that destroys itself in Awake.
    /// </summary>
    bool bSkipDestroy;
    #endregion
}
