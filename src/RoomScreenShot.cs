/*
 * Offers two room-capture flows behind UI buttons. GetFileCapture hides the first canvas it finds,
 * captures the screen to room_screen.png under persistentDataPath, shows the result in a popup and
 * shares the file through NativeShare. TakeScreenShot instead asks ScreenshotCamera for an
 * off-screen render, saved as HouseMap_shot_<picCount>.png, and previews it. DenyTakeScreenShot,
 * which ConfirmTakeScreenShot also calls, clears the preview and resets the popups and the shot
 * camera. Start must run before TakeScreenShot, since it sets the file name prefix.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class RoomScreenShot : MonoBehaviour
{
    public GameObject contentPopup;
    public GameObject screenShotCapturePopup;
    public RawImage imageCapture;
    public Canvas contentCanas;
    public Button screenShotBtn;
    private int picCount;
    private byte[] currentScreenShotData;
    private const string SCREENSHOT_NAME = "room_screen.png";
    string filePath = "";
    private void Start()
    {
        filePath = Application.persistentDataPath + "/HouseMap_shot";
    }

    public void RoomCapture()
    {
        StartCoroutine(GetFileCapture());
    }

    public IEnumerator GetFileCapture()
    {
        string dataPath = Application.persistentDataPath + "/" + SCREENSHOT_NAME;
        // The old file is deleted first, so the poll below waits for the new capture instead of
        // finding a stale file.
        if (File.Exists(dataPath))
        {
            File.Delete(dataPath);
        }
        // Waiting one frame and then for end of frame keeps the hidden canvas out of the captured
        // image.
        yield return null;
        FindObjectOfType<Canvas>().enabled = false;
        yield return new WaitForEndOfFrame();
        // The screenshot file appears later than this call, so the file is polled every 0.05 s,
        // and the canvas comes back only once the capture is written.
        ScreenCapture.CaptureScreenshot(SCREENSHOT_NAME);
        while (!File.Exists(dataPath))
        {
            yield return new WaitForSeconds(0.05f);
        }
        FindObjectOfType<Canvas>().enabled = true;
        byte[] parrShotFile = File.ReadAllBytes(dataPath);
        // LoadImage replaces the texture's size and contents with those of the PNG, so the
        // starting dimensions do not decide the result.
        Texture2D spShotTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGBA32, false);
        spShotTexture.LoadImage(parrShotFile);
        // The previous preview texture is destroyed before it is replaced, so repeated captures do
        // not keep old textures alive.
        Destroy(imageCapture.texture);
        imageCapture.texture = spShotTexture;
        screenShotCapturePopup.SetActive(true);
        // The share sheet opens right after the preview appears, and it shares the file on disk
        // rather than the bytes in memory.
        NativeShare share = new NativeShare();
        share.SetSubject("See my room!");
        share.AddFile(dataPath, null);
        share.Share();
    }

    public void TakeScreenShot()
    {
        StartCoroutine(IETakeScreenShot());
    }

    public void ConfirmTakeScreenShot()
    {
        // Confirming performs the same cleanup as denying; the written file stays on disk.
        DenyTakeScreenShot();
    }

    public void DenyTakeScreenShot()
    {
        currentScreenShotData = null;
        contentPopup.SetActive(false);
        screenShotCapturePopup.SetActive(false);
        screenShotBtn.gameObject.SetActive(true);
        Destroy(imageCapture.texture);
        imageCapture.texture = null;
        SetActiveScreenShotPopup(false);
        // The shot camera stays off until TakeScreenShot(string) enables it again.
        ScreenshotCamera.Instance.shotCamera.enabled = false;
    }

    IEnumerator IETakeScreenShot()
    {
        string shotPath = filePath + "_" + picCount + ".png";
        // ScreenshotCamera renders, writes the file and returns the PNG bytes within this call;
        // the frame wait only delays the preview.
        currentScreenShotData = ScreenshotCamera.Instance.TakeScreenShot(shotPath);
        yield return new WaitForEndOfFrame();
        Texture2D t2d = new Texture2D(Screen.width, Screen.height, TextureFormat.RGBA32, false);
        t2d.LoadImage(currentScreenShotData);

        imageCapture.texture = t2d;

        screenShotBtn.gameObject.SetActive(false);
        screenShotCapturePopup.SetActive(true);
    }

    public void SetActiveScreenShotPopup(bool active)
    {
        if (active)
        {
            // Puts the content canvas one step above the popup manager's canvas so it draws on
            // top; passing false returns it to sorting order 1.
            contentCanas.sortingOrder = PopupManager.Instance.GetComponent<Canvas>().sortingOrder + 1;
        }
        else
        {
            contentCanas.sortingOrder = 1;
        }
    }
}
