/*
 * Resizes a UI rect as the camera's orthographic size moves between the min and max settings. At
 * the max size the rect keeps its starting sizeDelta, and at the min size it takes targetSize.
 */
using UnityEngine;
using UnityEngine.UI;

public class SizeByCamera : MonoBehaviour
{
    public Camera camera;

    private float defaultCameraSize;

    [SerializeField] private float defaultMaxCameraSize;
    [SerializeField] private float defaultMinCameraSize;
    
    private Vector2 defaultSize;
    private Vector2 targetSize;
    
    private RectTransform rectTransform;
    
    // Start is called before the first frame update
    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        
        defaultSize = rectTransform.sizeDelta;
        // For example, with min 4 and max 10, targetSize is the starting size × 0.4 × 2, which is
        // 0.8 of it.
        targetSize = defaultSize * (defaultMinCameraSize / defaultMaxCameraSize) * 2f;
    }

    // Update is called once per frame
    void Update()
    {
        // With min 4 and max 10, an orthographic size of 7 gives 0.5, which lands halfway between
        // the two sizes. Lerp clamps results outside that range.
        float currentValue = (camera.orthographicSize - defaultMinCameraSize) / (defaultMaxCameraSize - defaultMinCameraSize);

        rectTransform.sizeDelta = Vector2.Lerp(targetSize, defaultSize, currentValue);
    }
}
