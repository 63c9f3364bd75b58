/*
 * A popup that punch-animates its label and plays the popup sound on Start. Its delete button
 * becomes usable one second later. DeletePopup raises eventDeletePopup for listeners and then
 * destroys the popup.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Popup : MonoBehaviour
{
    public Image itemImage;
    public Text itemName;
    public Button deleteBtn;


    public UnityEngine.Events.UnityEvent eventDeletePopup;

    void Start()
    {
        int animTime = 1;
        // The delay equals the punch duration, so the delete button is unlocked only after the
        // animation ends. This relies on deleteBtn starting out non-interactable.
        Invoke("WaitToDeletePopup", animTime);
        itemName.transform.DOPunchScale(Vector3.one * 1.25f, animTime, 2, 1f);
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
    }

    public void SetItemImage(Sprite sprite, string _itemName)
    {
        // A null sprite keeps the image already assigned, while the name is always replaced.
        if (sprite != null)
        {
            itemImage.sprite = sprite;
        }
        itemName.text = _itemName;
    }

    /// <summary>
    /// Used for a text-only popup, so the item image is hidden.
    /// </summary>
    public void SetPopupName(string _itemName)
    {
        itemImage.gameObject.SetActive(false);
        itemName.text = _itemName;
    }

    public void DeletePopup()
    {
        eventDeletePopup.Invoke();
        Destroy(gameObject);
    }

    void WaitToDeletePopup()
    {
        deleteBtn.interactable = true;
    }
}
