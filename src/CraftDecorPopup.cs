/*
 * Drives the decor crafting popup. ShowPopup fills in up to three material slots, the greyed decor
 * image and the build time, then shows the popup. Start gives each material a MaterialUIDrag and
 * wires the other two materials as its followers. When a drag ends on the craft machine, that
 * handler calls FinishCraft, which plays a timed effect sequence and then runs the callback stored
 * by ShowPopup.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System;

public class CraftDecorPopup : MonoBehaviour
{
    public Image material1;
    public Image material2;
    public Image material3;
    public Text material1Text;
    public Text material2Text;
    public Text material3Text;
    public Image decorImage;

    public Transform craftMachine;

    public GameObject craftingAnim;
    public ParticleSystem craftingFx;
    public ParticleSystem finishFx;
    public Button closeButton;

    public GameObject fxDecorImage;

    public Text decorTimerText;

    public Button completeButton;

    private Action callbackAction;

    Transform firstChild;
    int buildTime;

    // Start is called before the first frame update
    void Start()
    {
        firstChild = transform.GetChild(0);
        // Each handler gets the other two materials, so dragging any one of them pulls the whole
        // group.
        MaterialUIDrag drag1 = material1.gameObject.AddComponent<MaterialUIDrag>();
        drag1.craftDecorPopup = this;
        drag1.other1 = material2.transform;
        drag1.other2 = material3.transform;

        MaterialUIDrag drag2 = material2.gameObject.AddComponent<MaterialUIDrag>();
        drag2.craftDecorPopup = this;
        drag2.other1 = material1.transform;
        drag2.other2 = material3.transform;

        MaterialUIDrag drag3 = material3.gameObject.AddComponent<MaterialUIDrag>();
        drag3.craftDecorPopup = this;
        drag3.other1 = material2.transform;
        drag3.other2 = material1.transform;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void ShowPopup(Sprite materialSprite1, double number1, Sprite materialSprite2, double number2, Sprite materialSprite3, double number3, Sprite decorSprite, int time, Action callback)
    {
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
        // An earlier drag may have left the materials elsewhere, so they go back to their slot
        // centres.
        material1.transform.localPosition = Vector3.zero;
        material2.transform.localPosition = Vector3.zero;
        material3.transform.localPosition = Vector3.zero;

        material1.sprite = materialSprite1;
        material2.sprite = materialSprite2;
        material3.sprite = materialSprite3;

        material1Text.text = FactorySceneUI.Instance.templateList.ParseToString(number1);
        material2Text.text = FactorySceneUI.Instance.templateList.ParseToString(number2);
        material3Text.text = FactorySceneUI.Instance.templateList.ParseToString(number3);

        decorImage.sprite = decorSprite;
        // Grey marks the decor as not crafted yet; FinishCraft turns it white.
        decorImage.color = Color.gray;

        buildTime = time;

        // Timer
        var currentTime = System.DateTime.Now;
        var fillTime = currentTime.AddSeconds(buildTime);
        var diffTime = fillTime.Subtract(currentTime);
        // Only the minutes and seconds parts are shown, so hours drop out: 3725 seconds shows as
        // 02m:05s.
        decorTimerText.text = string.Format("{0:D2}m:{1:D2}s", diffTime.Minutes, diffTime.Seconds);

        // A null sprite hides that material's whole slot, so a recipe can use fewer than three
        // materials.
        material1.transform.parent.gameObject.SetActive(materialSprite1 != null);
        material2.transform.parent.gameObject.SetActive(materialSprite2 != null);
        material3.transform.parent.gameObject.SetActive(materialSprite3 != null);

        // Kept until FinishCraft; a null callback makes the last step of that sequence throw.
        callbackAction = callback;
        gameObject.SetActive(true);
        craftingAnim.SetActive(false);
        finishFx.gameObject.SetActive(false);
        completeButton.gameObject.SetActive(false);
    }

    public void ClosePopup()
    {
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
        gameObject.SetActive(false);
        craftingAnim.SetActive(false);
        finishFx.gameObject.SetActive(false);
        completeButton.gameObject.SetActive(false);
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
    }

    public bool IsShowing()
    {
        // Also false when a parent is inactive.
        return gameObject.activeInHierarchy;
    }

    public void FinishCraft()
    {
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.craftDragMaterialSound);

        // The steps run at 0, 1 and 1.5 seconds. Closing is locked while the crafting effects
        // play, and the decor is revealed with a punch at one second. Half a second later the
        // callback runs, closing is allowed again and the complete button appears.
        DOTween.Sequence()
            .AppendCallback(() =>
            {
                closeButton.interactable = false;
                craftingFx.Play();
                craftingAnim.SetActive(true);
            })
            .AppendInterval(1f)
            .AppendCallback(() =>
            {
                decorImage.color = Color.white;
                fxDecorImage.SetActive(true);
                decorImage.transform.DOPunchScale(new Vector3(0.1f, 0.1f, 0.0f), 0.4f, 2, 1);
                craftingAnim.SetActive(false);
            })
            .AppendInterval(0.5f)
            .AppendCallback(() =>
            {
                finishFx.gameObject.SetActive(true);
                callbackAction();
                closeButton.interactable = true;
                fxDecorImage.SetActive(false);
                completeButton.gameObject.SetActive(true);
            });
    }

    IEnumerator DelayClose(float delay)
    {
        // Uses scaled game time.
        yield return new WaitForSeconds(delay);
        ClosePopup();
    }

    /// <summary>
    /// Counts down in MM:SS, redrawing the text at most once per second. Each pass recomputes the
    /// time left from the clock, so late waits do not add up, and the last wait is cut short to the
    /// time left.
    /// </summary>
    IEnumerator BuildTimer(int buildTime)
    {
        decorTimerText.gameObject.SetActive(true);
        var fillTime = System.DateTime.Now.AddSeconds(buildTime);
        var diffTime = fillTime.Subtract(System.DateTime.Now);
        while (diffTime.TotalSeconds > 0)
        {
            var tick = Mathf.Min((float)diffTime.TotalSeconds, 1f);
            decorTimerText.text = string.Format("{0:D2}:{1:D2}", diffTime.Minutes, diffTime.Seconds);
            yield return new WaitForSeconds(tick);
            diffTime = fillTime.Subtract(System.DateTime.Now);
        }

        decorTimerText.gameObject.SetActive(false);
    }
}
