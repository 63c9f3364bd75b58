/*
 * A full-screen image fades in to hide a scene load, then fades out once Unity reports the new
 * active scene. Start subscribes to that event and OnDestroy removes the handler.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class LoadingCover : MonoBehaviour {
	RectTransform rectTransform;
	Canvas canvas;
	Vector2 vSize;

	Image image;

	// Use this for initialization
	void Start () {
		canvas = transform.root.GetComponent<Canvas>();

		rectTransform = GetComponent<RectTransform>();

 		vSize = canvas.GetComponent<RectTransform>().sizeDelta;

		image = GetComponent<Image>();

		SceneManager.activeSceneChanged += SceneManager_ActiveSceneChanged;
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

	void OnDestroy() 
	{
		SceneManager.activeSceneChanged -= SceneManager_ActiveSceneChanged;
	}

	
	public void Show(string sceneToLoad) 
	{
		// Blocks clicks for the fade and the load.
		image.raycastTarget = true;

		image.DOFade(1f, 0.66f).SetEase(Ease.OutQuint).OnComplete(() => {
			SceneManager.LoadScene(sceneToLoad);
		});
	}

	public void Hide(string currentScene)
	{
		image.DOFade(0f, 0.66f).SetEase(Ease.InQuint).OnComplete(() => {
			// Input passes through again only once the cover is fully transparent.
			image.raycastTarget = false;

			StartCoroutine(PopupManager.Instance.MoveInUI());

			if(currentScene == "RoomScene") {
				StartCoroutine(RoomSceneUI.Instance.MoveInUI());
			}
		});
	}

	void SceneManager_ActiveSceneChanged (Scene arg0, Scene arg1)
	{
		// arg1 is the newly active scene, so its name picks the UI to animate in.
		Hide (arg1.name);
	}
}
