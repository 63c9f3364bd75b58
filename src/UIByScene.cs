/*
 * Shows or hides this object when the active scene changes, based on its tag. Entering "RoomScene"
 * hides objects tagged "HouseMapOnly" or "HouseMapMerge". Entering "MergeScene" hides only
 * "HouseMapOnly". Every other scene or tag turns the object back on. The handler is attached in
 * Start and removed in OnDestroy, so only scene changes after Start are handled.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class UIByScene : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // The event is static, so the handler keeps running while this object is inactive. That is
        // what allows it to turn itself back on.
        SceneManager.activeSceneChanged += SceneManager_ActiveSceneChanged;
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnDestroy()
    {
        // Without this, the static event would keep a handler pointing at a destroyed object.
        SceneManager.activeSceneChanged -= SceneManager_ActiveSceneChanged;
    }

    /// <summary>
    /// arg1 is the newly active scene.
    /// </summary>
    void SceneManager_ActiveSceneChanged(Scene arg0, Scene arg1)
    {
        if (arg1.name == "RoomScene")
        {
            if (tag == "HouseMapOnly")
            {
                gameObject.SetActive(false);
            }
            else if (tag == "HouseMapMerge")
            {
                gameObject.SetActive(false);
            }
            else
            {
                // activeInHierarchy is also false when a parent is inactive. In that case
                // SetActive(true) only sets this object's own flag, and it stays hidden.
                if (!gameObject.activeInHierarchy)
                {
                    gameObject.SetActive(true);
                }
            }
        }
        else if (arg1.name == "MergeScene")
        {
            if (tag == "HouseMapOnly")
            {
                gameObject.SetActive(false);
            }
            else
            {
                if (!gameObject.activeInHierarchy)
                {
                    gameObject.SetActive(true);
                }
            }
        }
        else
        {
            if (!gameObject.activeInHierarchy)
            {
                gameObject.SetActive(true);
            }
        }
    }
}
