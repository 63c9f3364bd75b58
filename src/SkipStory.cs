/*
 * Each time this component is enabled, it advances the tutorial one step and then disables itself.
 */
using UnityEngine;

public class SkipStory : MonoBehaviour
{
    void OnEnable()
    {
        TutorialManager.Instance.NextStepMySelf(null, false);
        this.enabled = false;
    }
}
