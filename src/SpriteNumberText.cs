using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows an integer string as one Image child per digit, and rebuilds the children only when text
/// changes.
/// </summary>
public class SpriteNumberText : MonoBehaviour
{
    public Sprite[] numberSprites;
    public string text = "0";
    string prevText = "0";


    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (prevText != text)
        {
            int parsed = 0;

            // Text that is not an integer of digits alone (no sign or spaces) is put back to the last
            // shown value, so it is not parsed again every frame.
            if(!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out parsed))
            {
                text = prevText;
                return;
            }

            // Destroy is deferred, so surplus children still exist this frame; only the first
            // text.Length children are read below.
            for (int i = text.Length; i < transform.childCount; i++)
            {
                Destroy(transform.GetChild(i).gameObject);
            }

            for (int i = transform.childCount; i < text.Length; i++)
            {
                GameObject digitObject = new GameObject();
                digitObject.AddComponent<Image>();
                digitObject.transform.SetParent(transform);
            }

            for (int i = 0; i < text.Length; i++)
            {
                var digitImage = transform.GetChild(i).GetComponent<Image>();
                // Each digit indexes numberSprites directly, so the array must hold the sprites
                // for 0 to 9 in that order.
                digitImage.sprite = numberSprites[int.Parse(text[i].ToString())];
                digitImage.SetNativeSize();
            }
            prevText = text;
        }
        
        
    }
}
