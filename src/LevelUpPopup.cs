/*
 * Shows the level-up reward popup and adds up gems for every level gained since the last reset.
 * The gems go into player data when the popup opens. On close it may advance the level-5 tutorial,
 * sends the gem object to the tracking service and hides itself. Start fetches the tracking
 * service lazily.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelUpPopup : MonoBehaviour 
{
  public Text levelText;
  public Text gemText;
  
  private int currentLevel;
  private int currentGem;
  
  private TrackingService trackingService;

  private void Start()
  {
    // Start service
    if(this.trackingService == null) {
      this.trackingService = ServiceCenter.Instance.GetService<TrackingService> ();
    }
  }
	
  // Update is called once per frame
  private void Update() 
  {
  }
  
  public void ShowPopup(int level)
  {
    // Called directly so trackingService is set even if Unity has not run Start on this inactive
    // object yet.
    this.Start ();
    
    int gem = LevelUpPopup.GetGemByLevel (level);
    
    // Adds the reward for each earlier pending level, k from 1 to count-1. For example, count 3 at
    // level 7 covers levels 7, 6 and 5, giving 30 gems.
    for(int i = ServiceCenter.Instance.GetLevelUp (), k = 1; k < i; k++) {
      gem += LevelUpPopup.GetGemByLevel (level - k);
    }
    
    currentLevel = level;
    currentGem = gem;
    
    this.gameObject.SetActive(true);
    
    levelText.text = level.ToString();
    gemText.text = gem.ToString();
    
    ServiceCenter.Instance.playerData.gem.value += currentGem;
    
    // Cleared after crediting so the next popup counts only new level-ups.
    ServiceCenter.Instance.ResetLevelUp ();
    
    // Play sound.
    SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
  }
  
  public void ClosePopup()
  {
    SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
    
    // Runs once, because the flag set below stops it from running again.
    if(currentLevel >= 5 && ServiceCenter.Instance.playerData.tutorialLevel5 == false && TutorialManager.Instance.IsDone == false) {
      FactorySceneUI.Instance.HideAllPopup ();
      
      TutorialManager.Instance.NextStepMySelf (null, false);
      
      ServiceCenter.Instance.playerData.tutorialLevel5 = true;
    }
    
    this.trackingService.UpdateObject (ServiceCenter.Instance.playerData.gem);
    
    this.gameObject.SetActive(false);
    
    // Play sound.
    SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
  }
  
  /// <summary>
  /// Returns 10 for every level.
  /// </summary>
  public static int GetGemByLevel(int level)
  {
    return 10;
  }
}
