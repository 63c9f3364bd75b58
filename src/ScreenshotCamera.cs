/*
 * Keeps one camera instance that renders the scene into its own 1920x1080 render texture for
 * off-screen room captures. OnEnable builds the texture and points the camera at it, and OnDisable
 * destroys it. TakeScreenShot(string) copies the main camera's position and orthographic size,
 * renders, reads the pixels back, scales them to 480x270, encodes PNG and writes the file. The
 * TakeScreenShotAndSave coroutine does the same at end of frame, then detaches the target and
 * disables the camera.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This script will take screenshot!
/// </summary>
public class ScreenshotCamera : MonoBehaviour
{
	public RenderTexture renderTexture;
	public Camera shotCamera;

	private bool bSkipDestroy;

	private static ScreenshotCamera _instance;
	private const string fileName = "HouseMap_shot.png";
	public static ScreenshotCamera Instance
	{
		get { return _instance; }
	}
	void Awake()
	{
		// A second copy destroys itself and sets bSkipDestroy, so its OnDestroy leaves the
		// existing instance in place.
		if (_instance != null && _instance != this)
		{
			bSkipDestroy = true;
			Destroy(this.gameObject);
			return;
		}
		_instance = this;
	}

    private void OnEnable()
    {
        shotCamera = GetComponent<Camera>();
        // The 24 is the depth buffer bit count. Mipmaps are off and antiAliasing is 1, so
        // ReadPixels gets one sample per pixel at full size.
        renderTexture = new RenderTexture(1920, 1080, 24);
        renderTexture.useMipMap = false;
        renderTexture.antiAliasing = 1;
        shotCamera.targetTexture = renderTexture;
    }

    private void OnDisable()
    {
        // The next enable creates its own target.
        Destroy(renderTexture);
    }

    private void OnDestroy()
	{
		if (bSkipDestroy) return;
		_instance = null;
	}
    public IEnumerator TakeScreenShotAndSave(string filePath)
    {
        yield return new WaitForEndOfFrame();

        // ReadPixels reads from RenderTexture.active, so the previous active texture is saved here
        // and restored afterward.
        RenderTexture activeRenderTexture = RenderTexture.active;
        RenderTexture.active = renderTexture;

        Texture2D screenShotTexture = new Texture2D(1920, 1080, TextureFormat.ARGB32, false);
        shotCamera.Render();
        // The read rectangle matches the 1920x1080 render texture created in OnEnable.
        screenShotTexture.ReadPixels(new Rect(0, 0, 1920, 1080), 0, 0, false);
        screenShotTexture.Apply();
        shotCamera.targetTexture = null;
        RenderTexture.active = activeRenderTexture;

        int width = 480;
        // 480 * 9 / 16 = 270, which keeps the 16:9 shape of the 1920x1080 render.
        int height = (int)(width * (9.0f / 16));
        TextureScaler.scale(screenShotTexture, width, height, FilterMode.Trilinear);

        byte[] byteShotTexture = screenShotTexture.EncodeToPNG();
        Destroy(screenShotTexture);


        File.WriteAllBytes(filePath, byteShotTexture);
        // The camera stays disabled until TakeScreenShot(string) enables it again.
        shotCamera.enabled = false;
    }

    /// <summary>
    /// Renders within the call instead of waiting for end of frame, and leaves the camera targeting
    /// the render texture afterward.
    /// </summary>
    public byte[] TakeScreenShot()
    {
        // TakeScreenShotAndSave unhooks the target, so it is set again before rendering.
        shotCamera.targetTexture = renderTexture;
        RenderTexture activeRenderTexture = RenderTexture.active;
        RenderTexture.active = renderTexture;

        Texture2D screenShotTexture = new Texture2D(1920, 1080, TextureFormat.ARGB32, false);
        shotCamera.Render();
        screenShotTexture.ReadPixels(new Rect(0, 0, 1920, 1080), 0, 0, false);
        screenShotTexture.Apply();
        RenderTexture.active = activeRenderTexture;

        int width = 480;
        int height = (int)(width * (9.0f / 16));
        TextureScaler.scale(screenShotTexture, width, height, FilterMode.Trilinear);
        byte[] byteShotTexture = screenShotTexture.EncodeToPNG();
        Destroy(screenShotTexture);

        return byteShotTexture;
    }

    public IEnumerator GetTextureOfRoom(string room)
    {
        // Loads <room>_shot.png from persistentDataPath through a file URL; the texture check
        // skips sprite creation when loading fails.
        WWW www = new WWW("file://" + Application.persistentDataPath + "/" + room + "_shot.png");
        yield return www;
        if (www.texture)
        {
            Sprite.Create(www.texture, new Rect(0f, 0f, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
        }
    }

    public byte[] TakeScreenShot(string filePath)
    {
        shotCamera.enabled = true;
        // Copying the main camera's orthographic size and position makes the off-screen render
        // frame the same area the player sees.
        shotCamera.orthographicSize = Camera.main.orthographicSize;
        shotCamera.transform.position = Camera.main.transform.position;
        byte[] byteShotTexture = TakeScreenShot();
        File.WriteAllBytes(filePath, byteShotTexture);
        return byteShotTexture;
    }
}

[System.Serializable]
public class ScreenShotData
{
	public Texture2D texture;
}
