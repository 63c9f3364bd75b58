/*
 * Shows the childs objects only while this object's Button is interactable and, when
 * textLengthCheck is set, its text is not empty. inverseChilds are shown only while the button is
 * not interactable. Check applies this on Start and OnEnable, and Update calls it again whenever
 * interactability or text emptiness differs from the values Check last cached.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonEnableChild : MonoBehaviour {
    public Text textLengthCheck;
    public Transform[] childs;
    public Transform[] inverseChilds;

    private Button myButton;
    private bool prevInteractable;
    private bool prevHasText;

	// Use this for initialization
	void Start () {
        myButton = GetComponent<Button>();

        if (myButton && childs != null)
        {
            Check();
        }
    }

    /// <summary>
    /// On the first enable this runs before Start, so myButton is still null and the check waits
    /// for Start.
    /// </summary>
    private void OnEnable()
    {
        if (myButton && childs != null)
        {
            Check();
        }
    }

    // Update is called once per frame
    void Update () {
        // Only re-applies when interactability or the tracked text's emptiness changed since the last Check.
        if (myButton && childs != null && (prevInteractable != myButton.IsInteractable()
            || (textLengthCheck != null && prevHasText != textLengthCheck.text.Length > 0)))
        {
            Check();
        }
    }

    void Check()
    {
        if (textLengthCheck != null)
        {
            for (int i = 0; i < childs.Length; i++)
            {
                childs[i].gameObject.SetActive(myButton.IsInteractable() && textLengthCheck.text.Length > 0);
            }
        }
        else
        {
            for (int i = 0; i < childs.Length; i++)
            {
                childs[i].gameObject.SetActive(myButton.IsInteractable());
            }
        }

        // inverseChilds follow interactability alone and ignore the text.
        for (int i = 0; i < inverseChilds.Length; i++)
        {
            inverseChilds[i].gameObject.SetActive(!myButton.IsInteractable());
        }

        // Cached so that Update can skip Check until something changes.
        prevInteractable = myButton.IsInteractable();
        prevHasText = textLengthCheck != null && textLengthCheck.text.Length > 0;
    }
}
