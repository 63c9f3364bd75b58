/*
 * Colours the tab labels: the selected toggle's text turns dark red (154/255 red) and the rest
 * turn white. It also exposes parallel lists of tab transforms, toggles and scroll views that are
 * matched by index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Tabbar : MonoBehaviour {
    public List<Transform> tabsItem;
    public List<Toggle> tabs;
    public List<ScrollRect> scrollView;


    /// <summary>
    /// Each toggle needs a Text in its children. Otherwise GetComponentInChildren returns null and
    /// the colour assignment throws.
    /// </summary>
    public void TabbarHasChanged() {
        foreach (Toggle tab in tabs) {
            if (tab.isOn == true) {
                tab.GetComponentInChildren<Text>().color = new Color(154f / 255f, 0, 0);
            } else {
                tab.GetComponentInChildren<Text>().color = Color.white;
            }
        }
    }
}
