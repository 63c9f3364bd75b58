/*
 * Shows a leaderboard in tabbed scroll views and fills in the player's own row. Start runs a
 * coroutine that asks XGameClient for the "Friends" board. It sends the Facebook ID stored in
 * PlayerPrefs, the country "VN" and descending order. The reply comes back through
 * actionXClientResponse. That callback walks the returned items, picks a medal sprite for ranks 1
 * to 3 and passes each item to AddItem. AddItem clones the row template into the scroll view of
 * the tab whose name matches the item. SetPlayerData writes to the single row in itemPLayer and
 * does not depend on the server reply.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LeaderBoard : MonoBehaviour
{
    /// <summary>
    /// tabsItem, tabs and scrollView share an index, so the position found in tabsItem picks the
    /// matching scroll view.
    /// </summary>
    public Tabbar tabbar;
    public TabbarItem itemPLayer;
    public Sprite firstPlaceSprite, secondPlaceSprite, thirdPlaceSprite;
    /// <summary>
    /// Row prefab that AddItem clones once for each leaderboard entry.
    /// </summary>
    public GameObject tabbarItem;

    private XClientResponse response;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(GetDataFromServer());
    }

    /// <summary>
    /// GetLeaderboard is only started here, and the results arrive in actionXClientResponse. The
    /// yield just ends the coroutine after one frame and does not wait for the reply.
    /// </summary>
    IEnumerator GetDataFromServer()
    {
        string fbId = PlayerPrefs.GetString("PLAYERFBID");
        Debug.Log("FB ID " + PlayerPrefs.GetString("PLAYERFBID"));
        string leaderboardId = "Friends";
        string country = "VN";
        bool friend = false;
        XGameClient.Order order = XGameClient.Order.LARGER;
        XGameClient.Instance.GetLeaderboard(fbId, leaderboardId, country, friend, order, 0,
            actionXClientResponse
        );

        yield return new WaitForEndOfFrame();
    }
    /// <summary>
    /// A null response or null data adds no rows. For each item, the rank chooses the sprite: 1, 2
    /// and 3 map to the three medal sprites, and any other rank leaves it null.
    /// </summary>
    private void actionXClientResponse(XClientResponse _response)
    {
        response = _response;
        XLeaderboardData xLeaderboardData = null;
        if (response != null)
        {
            xLeaderboardData = (XLeaderboardData)response.data;

            Debug.Log(response.message);
        }
        if (xLeaderboardData != null)
        {
            for (int i = 0; i < xLeaderboardData.items.Count; i++)
            {
                int rank = xLeaderboardData.items[i].rank;
                Sprite sprite = null;
                if (rank == 1)
                {
                    sprite = firstPlaceSprite;
                }
                if (rank == 2)
                {
                    sprite = secondPlaceSprite;
                }
                if (rank == 3)
                {
                    sprite = thirdPlaceSprite;

                }
                // The rank goes in as both the order number and the level, and leaderboardid
                // serves as both the tab to look up and the displayed name.
                AddItem(xLeaderboardData.items[i].leaderboardid, sprite, xLeaderboardData.items[i].rank, rank, xLeaderboardData.items[i].leaderboardid, xLeaderboardData.items[i].score);
            }
        }
    }
    /// <summary>
    /// Rank 501 shows "&gt;500" and keeps whatever sprite the row already has. Ranks 1 to 3 get a
    /// medal sprite, and any other rank leaves the sprite unchanged.
    /// </summary>
    public void SetPlayerData(int orderNumber, int level, string name, double houseValue)
    {
        var itemData = itemPLayer;

        if (orderNumber > 500)
        {
            itemData.idText.text = ">500";
        }
        else
        {
            itemData.idText.text = orderNumber.ToString();

            if (orderNumber == 1)
            {
                itemData.idBg.sprite = firstPlaceSprite;
            }
            if (orderNumber == 2)
            {
                itemData.idBg.sprite = secondPlaceSprite;
            }
            if (orderNumber == 3)
            {
                itemData.idBg.sprite = thirdPlaceSprite;
            }
        }

        itemData.levelText.text = level.ToString();
        itemData.nameText.text = name;
        itemData.houseValueText.text = houseValue.ToString();
    }
    public void AddItem(string tab, Sprite orderSprite, int orderNumber, int level, string name, double houseValue)
    {
        // FindIndex returns -1 when no tab has this name, and scrollView[-1] then throws, so every
        // entry's tab name must exist in tabsItem.
        int indexTab = tabbar.tabsItem.FindIndex(x => x.name == tab);
        GameObject item = Instantiate(tabbarItem, tabbar.scrollView[indexTab].content);
        item.SetActive(true);
        var itemData = item.GetComponent<TabbarItem>();

        if (orderNumber > 500)
        {
            itemData.idText.text = ">500";
        }
        else
        {
            itemData.idText.text = orderNumber.ToString();

            // This branch also covers ranks of 0 or below, which assign whatever sprite was passed
            // in, null from the callback.
            if (orderNumber <= 3)
            {
                itemData.idBg.sprite = orderSprite;
            }
        }

        itemData.levelText.text = level.ToString();
        itemData.nameText.text = name;
        itemData.houseValueText.text = houseValue.ToString();
    }
}
