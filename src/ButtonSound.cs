/*
 * Lets a UI button play the shared SoundManager's button sound.
 */
using UnityEngine;

public class ButtonSound : MonoBehaviour
{
    public void PlayButtonSound()
    {
        SoundManager.Instance.PlayButtonSound();
    }
}
