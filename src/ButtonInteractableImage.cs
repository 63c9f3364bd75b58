/*
 * Tints this object's Image with disableColor while the Button on its parent is not interactable.
 * Otherwise it restores the colour the Image had at Start, checking every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonInteractableImage : MonoBehaviour
{
    public Color disableColor = Color.white;

    private Button parentButton;
    private Image myImage;
    private Color normalColor;

    // Use this for initialization
    void Start()
    {
        myImage = GetComponent<Image>();
        parentButton = transform.parent.GetComponent<Button>();

        if (myImage)
        {
            // Captured once, so any later colour set elsewhere is overwritten each frame.
            normalColor = myImage.color;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (parentButton && myImage)
        {
            if (parentButton.IsInteractable())
                myImage.color = normalColor;
            else
                myImage.color = disableColor;
        }
    }
}
