/*
 * Offers this object's transform to TutorialSupporter.Instance at Awake, again at Start, on every
 * active-scene change, and whenever RecheckTutorialTransform is called, skipping each offer while
 * no supporter instance exists.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TutorialNeedTransform : MonoBehaviour
{
    void Awake()
    {
        if (TutorialSupporter.Instance)
            TutorialSupporter.Instance.DoYouNeedMyTransform(transform);
    }
    // Start is called before the first frame update
    void Start()
    {
        if (TutorialSupporter.Instance)
            TutorialSupporter.Instance.DoYouNeedMyTransform(transform);
        // Subscribed in Start and removed in OnDestroy, so the static event never calls back into
        // a destroyed object.
        SceneManager.activeSceneChanged += SceneManager_ActiveSceneChanged;
    }

    private void OnDestroy()
    {
        SceneManager.activeSceneChanged -= SceneManager_ActiveSceneChanged;
    }

    private void SceneManager_ActiveSceneChanged(Scene arg0, Scene arg1)
    {
        if (TutorialSupporter.Instance)
            TutorialSupporter.Instance.DoYouNeedMyTransform(transform);
    }

    public void RecheckTutorialTransform()
    {
        if (TutorialSupporter.Instance)
            TutorialSupporter.Instance.DoYouNeedMyTransform(transform);
    }
}
