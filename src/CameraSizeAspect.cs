/*
 * Sets the orthographic size once in Awake so that the visible width designed at originalAspect
 * stays about the same on other screen shapes. When less is set, the size never drops below
 * originalSize; when greater is set, it never rises above it.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class CameraSizeAspect : MonoBehaviour
{
    public float originalSize;
    public float originalAspect;
    public bool less = false;
    public bool greater = false;

    public Camera camera;

    // Awake is called when the script instance is being loaded.
    void Awake()
    {
        camera = GetComponent<Camera>();

        if (less == true)
        {
            // Visible width is 2 * size * aspect, so size 5 designed at 1.778 becomes 5 * 1.778 /
            // 1.333 = 6.67 on a 4:3 screen.
            camera.orthographicSize = originalSize * (originalAspect / camera.aspect);

            if (camera.orthographicSize < originalSize)
            {
                camera.orthographicSize = originalSize;
            }
        }
        else if (greater == true)
        {
            camera.orthographicSize = originalSize * (originalAspect / camera.aspect);

            if (camera.orthographicSize > originalSize)
            {
                camera.orthographicSize = originalSize;
            }
        }
    }
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }
}
