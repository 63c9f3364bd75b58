/*
 * Shows and hides a panel listing the player's material amounts, each formatted in shorthand by
 * the template list, and plays the popup sound on both open and close.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoragePopup : MonoBehaviour
{
    public Text[] materialTexts;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    { 
    }
    public void ShowPopup()
    {
        for(int i = 0; i < materialTexts.Length; i++)
        {
            // Text i shows material i, so the materials array needs at least as many entries as
            // materialTexts.
            materialTexts[i].text = FactorySceneUI.Instance.templateList.ParseToString(ServiceCenter.Instance.playerData.material.materials[i]);
        }
        gameObject.SetActive(true);
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
    }
    public void ClosePopup()
    {
        gameObject.SetActive(false);
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
    }

    public bool IsShowing()
    {
        return gameObject.activeInHierarchy;
    }
}
