/*
 * References to one leaderboard row's rank text and background, level, name and house value.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabbarItem : MonoBehaviour
{
    public Text idText;
    public Image idBg;
    public Text levelText;
    public Text nameText;
    public Text houseValueText;
}
