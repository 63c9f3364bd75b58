/*
 * Checks SoundManager's music playlist and positioning sound, PopupManager's scale-in, scale-out
 * and tutorial backgrounds, and the Popup toast's delete timing. Time is driven by Loop.Run, so
 * each assert follows the seconds after which a state must hold.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>G1 SoundManager, G3 PopupManager and the Popup toast.</summary>
public class SoundAndPopupTests : GameTest
{
    [Fact]
    public void MusicPlaysThroughThePlaylistAndMuteStopsSoundButNotThePlaylist()
    {
        Start();
        var sound = SoundManager.Instance;
        var music = sound.musicAudioSource;
        // The playlist starts on listRoomAudio[0] and moves to [1] after 1.05 s.
        Assert.Same(sound.listRoomAudio[0], music.clip);
        Loop.Run(1.05f);
        Assert.Same(sound.listRoomAudio[1], music.clip);

        // Muting sets mute while the clip keeps changing: after 2 s it is back on
        // listRoomAudio[0].
        PopupManager.Instance.MuteMusic();
        Loop.Run(2f);
        Assert.True(music.mute);
        Assert.Same(sound.listRoomAudio[0], music.clip);

        var positioning = sound.positioningAudioSource;
        // The positioning source plays the looping decor clip at volume 0.3.
        sound.PlayPositioningSound();
        sound.PositioningSound(0.3f);
        Assert.Same(sound.positioningDecorSound, positioning.clip);
        Assert.True(positioning.loop);
        // With sound muted, the 0.8 request is ignored and 0.3 stays; Stop then Play leaves no
        // clip and no loop.
        PopupManager.Instance.MuteSound();
        sound.PositioningSound(0.8f);
        Assert.Equal(0.3f, positioning.volume);
        sound.StopPositioningSound();
        sound.PlayPositioningSound();
        Assert.Null(positioning.clip);
        Assert.False(positioning.loop);
    }

    [Fact]
    public void PopupsScaleInAndOutAndTutorialBackgroundsShow()
    {
        Start();
        var popups = PopupManager.Instance;
        var target = FactorySceneUI.Instance.settingPopup;
        var panel = target.transform.GetChild(0);

        // ShowFx activates the popup with its panel at scale zero; 0.6 s later it is full size.
        popups.ShowFx(target);
        Assert.True(target.activeSelf);
        Assert.Equal(Vector3.zero, panel.localScale);
        Loop.Run(0.6f);
        Assert.Equal(Vector3.one, panel.localScale);

        // HideFx keeps it active while shrinking and turns it off between 0.3 and 0.6 s.
        popups.HideFx(target);
        Loop.Run(0.3f);
        Assert.True(target.activeSelf);
        Loop.Run(0.3f);
        Assert.False(target.activeSelf);

        // Shown again while it still shrinks, it stays shown.
        popups.ShowFx(target);
        Loop.Run(0.6f);
        popups.HideFx(target);
        Loop.Run(0.3f);
        popups.ShowFx(target);
        Loop.Run(0.6f);
        Assert.True(target.activeSelf);
        Assert.Equal(Vector3.one, panel.localScale);

        popups.ShowTutorialBackground();
        popups.ShowTutorialTapText();
        popups.ShowTutorialBackground2();
        popups.HideTutorialBackground2();
        Assert.True(popups.tutorialBackground.transform.Find("TapContinue").gameObject.activeSelf);
        Assert.False(popups.tutorialBackground2.activeSelf);
    }

    [Fact]
    public void AToastCanBeDeletedAfterItsSecondAndTellsSo()
    {
        Start();
        // A toast built by hand from just the parts it uses.
        var toast = new GameObject("Popup").AddComponent<Popup>();
        toast.itemImage = new GameObject("Image").AddComponent<Image>();
        toast.itemName = new GameObject("Name").AddComponent<Text>();
        toast.deleteBtn = new GameObject("Delete").AddComponent<Button>();
        toast.deleteBtn.interactable = false;
        int told = 0;
        toast.eventDeletePopup.AddListener(() => told++);

        // The delete button turns on between 0.9 and 1.1 s.
        Loop.Run(0.9f);
        Assert.False(toast.deleteBtn.interactable);
        Loop.Run(0.2f);
        Assert.True(toast.deleteBtn.interactable);

        // Deleting raises the event once and destroys the toast by the next frame.
        toast.DeletePopup();
        Loop.Tick(0.02f);
        Assert.Equal(1, told);
        Assert.True(toast == null);
    }
}
