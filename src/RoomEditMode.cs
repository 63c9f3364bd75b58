/*
 * Shows or hides every ShopBlockButton in the scene each time SwitchEditMode is called. Start
 * calls it once, so the buttons start hidden.
 */
using UnityEngine;

public class RoomEditMode : MonoBehaviour {
	ShopBlockButton[] listShopBlock;

	/// <summary>
	/// Holds the visibility the next switch will apply, so it is the opposite of what is showing
	/// now.
	/// </summary>
	bool active;

	// Use this for initialization
	void Start() {
		SwitchEditMode();
	}
	
	public void SwitchEditMode()
    {
		if (listShopBlock == null)
        {
			// The buttons are found once and cached, so any added later are not toggled.
			listShopBlock = FindObjectsOfType<ShopBlockButton>();
		}

		for (int i=0;i< listShopBlock.Length;i++)
        {
			listShopBlock[i].gameObject.SetActive(active);
		}

		active = !active;
	}

	public bool GetIsEditMode()
    {
		return !active;
    }
}
