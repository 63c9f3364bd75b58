/*
 * Keeps one persistent audio manager alive across scenes, cycling a music playlist and playing
 * sound effects on demand. Music plays on its own source and advances through a coroutine that
 * reschedules itself after each track. Short effects share one source through PlayOneShot and are
 * skipped while muteSound is set. A looping placement sound runs on a third source, where callers
 * start it, adjust its volume and stop it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class SoundManager : MonoBehaviour
{
    public AudioSource musicAudioSource;
    public AudioSource soundAudioSource;
    public AudioSource positioningAudioSource;

    public List<AudioClip> listRoomAudio;
    public List<AudioClip> listMergeAudio;
    
    public AudioClip machineTapSound;
    public AudioClip collectMaterialSound;
    public AudioClip storageSound;
    public AudioClip buttonSound;
    public AudioClip claimRandOrderSound;
    public AudioClip craftDragMaterialSound;
    public AudioClip getCoinSound;
    public AudioClip getGemSound;
    public AudioClip newRandOrderSound;
    public AudioClip shippingSound;
    public AudioClip shippingReleaseSound;
    public AudioClip actionSound;
    public AudioClip switchOrderSound;

    public AudioClip cleanTrashSound;
    public AudioClip decorPositionPerfectSound;
    public AudioClip decorPositionSound;
    public AudioClip positioningDecorSound;

    public AudioClip claimOrderSound;
    public AudioClip upgradeMachineSound;
    public AudioClip upgradeMachineSkinSound;

    public AudioClip offlineEarningSound;
    public AudioClip popupSound;
    public AudioClip textCountSound;

    public AudioClip shippingItemSound;

    private bool _muteSound;
    private bool _muteMusic;
    /// <summary>
    /// Holds the first manager that woke; other scripts reach it through Instance.
    /// </summary>
    private static SoundManager _instance;

    public static SoundManager Instance
    {
        get { return _instance; }
    }


    /// <summary>
    /// Only gates new plays; the setter leaves sounds that are already playing untouched.
    /// </summary>
    public bool muteSound
    {
        get { return _muteSound; }
        set
        {
            _muteSound = value;
        }
    }

    /// <summary>
    /// Mutes the music source itself, so the playlist keeps advancing silently while muted.
    /// </summary>
    public bool muteMusic
    {
        get { return _muteMusic; }
        set
        {
            _muteMusic = value;
            musicAudioSource.mute = value;
        }
    }

    /// <summary>
    /// Any later copy destroys itself, so only the first manager and its playlist survive scene
    /// loads.
    /// </summary>
    private void Awake()
    {
        if ((_instance != null) && (_instance != this))
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        CreateMusicTheme(Instance.listRoomAudio, 0);
    }
    
    public void CreateMusicTheme(List<AudioClip> listAudio, int index)
    {
        // Cancels the pending advance of any earlier playlist so two chains never fight over the
        // music clip.
        StopAllCoroutines();
        int i = index;

        // An index past the end wraps to the first clip, e.g. index 5 with 3 clips plays clip 0;
        // listAudio needs at least one clip.
        if (i > listAudio.Count - 1)
            i = 0;

        musicAudioSource.clip = listAudio[i];
        musicAudioSource.playOnAwake = true;
        musicAudioSource.Play();
        StartCoroutine(playNextMusicTheme(listAudio, i));
    }

    private IEnumerator playNextMusicTheme(List<AudioClip> listAudio, int currentIndex)
    {
        // Waits one clip length, then plays the next clip, wrapping from the last to 0, and
        // schedules itself again, so the list loops until coroutines are stopped.
        yield return new WaitForSeconds(listAudio[currentIndex].length);
        var i = currentIndex + 1;
        if (i > listAudio.Count - 1)
            i = 0;
        musicAudioSource.clip = listAudio[i];
        musicAudioSource.Play();
        StartCoroutine(playNextMusicTheme(listAudio, i));
    }


    /// <summary>
    /// PlayOneShot lets overlapping effects share the single effects source.
    /// </summary>
    public void PlaySoundEfx(AudioClip clip)
    {
        if (!muteSound) soundAudioSource.PlayOneShot(clip);
    }

    //SFX

    public void PlayButtonSound()
    {
        if (!muteSound) soundAudioSource.PlayOneShot(buttonSound);
    }

    public void PlayGetCoinSound()
    {
        if (!muteSound) soundAudioSource.PlayOneShot(getCoinSound);
    }

    public void PlayGetGemSound()
    {
        if (!muteSound) soundAudioSource.PlayOneShot(getGemSound);
    }

    public void PlayTextCountingSound()
    {
        if (!muteSound) soundAudioSource.PlayOneShot(textCountSound);
    }

    public void PlayPopupSound()
    {
        if (!muteSound) soundAudioSource.PlayOneShot(popupSound);
    }

    public void PlayActionSound()
    {
        if (!muteSound) soundAudioSource.PlayOneShot(actionSound);
    }

    /// <summary>
    /// Uses a separate source so this loop can be adjusted and stopped without cutting off one-shot
    /// effects.
    /// </summary>
    public void PlayPositioningSound()
    {
        if (!muteSound)
        {
            positioningAudioSource.clip = positioningDecorSound;
            positioningAudioSource.loop = true;
            positioningAudioSource.Play();
        }
    }

    public void PositioningSound(float volume)
    {
        if (!muteSound)
        {
            positioningAudioSource.volume = volume;
        }
    }

    /// <summary>
    /// Runs even when muted, so a loop started before muting can still end; clearing clip and loop
    /// leaves the source idle.
    /// </summary>
    public void StopPositioningSound()
    {
        positioningAudioSource.Stop();
        positioningAudioSource.clip = null;
        positioningAudioSource.loop = false;
    }
}
