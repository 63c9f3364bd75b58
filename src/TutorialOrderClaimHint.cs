/*
 * Shows a tutorial hand over the claim button after it stays interactable for timeToShow seconds,
 * and hides it and resets the timer once the button becomes non-interactable.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialOrderClaimHint : MonoBehaviour
{
    public GameObject tutorialHand;
    public Button claimButton;
    public float timeToShow = 5f;
    private float fTimer;
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (claimButton.interactable)
        {
            // With timeToShow 5, the hand appears once about 5 continuous seconds have passed;
            // after that the timer stops growing.
            if (fTimer >= timeToShow)
            {
                tutorialHand.SetActive(true);
                // Set every frame so the hand follows the button, 0.2 world units above it.
                tutorialHand.transform.position = claimButton.transform.position + new Vector3(0, 0.2f, 0);
            }
            else fTimer += Time.deltaTime;
        }
        else
        {
            fTimer = 0;
            tutorialHand.SetActive(false);
        }
    }
}
