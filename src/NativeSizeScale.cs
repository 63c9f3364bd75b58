using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sizes the Image to its sprite's native size, shrunk so its larger side fits maxSize.
/// </summary>
public class NativeSizeScale : MonoBehaviour
{
    public float maxSize = 100;

    // A copy whose maxSize is changed after it is spawned takes the new size on its first frame.
    void Start()
    {
        SetNativeSize();
    }

    public void SetNativeSize()
    {
        Image image = GetComponent<Image>();
        image.SetNativeSize();

        // Example: a 300x150 sprite with maxSize 100 becomes 100x50; smaller sprites keep their
        // size.
        Vector2 size = image.rectTransform.sizeDelta;
        float max = Mathf.Max(size.x, size.y);
        if (max > maxSize)
        {
            image.rectTransform.sizeDelta = size * (maxSize / max);
        }
    }
}
