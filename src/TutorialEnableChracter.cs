/*
 * Plays a tutorial character's Spine animations while enabled. It shows and places the character,
 * plays the start animation and then idle. Afterwards, if randomAnimation is set, it keeps
 * switching between that animation and idle at random. Disabling the component hides the
 * character.
 */
using System.Collections;
using Spine.Unity;
using UnityEngine;

public class TutorialEnableChracter : MonoBehaviour
{
    public SkeletonGraphic character;
    public bool flipX;
    public Vector2 vStart;
    public string startAnimation;
    public string idleAnimation = "idle";
    public string randomAnimation;
    public float idleAfter = 1f;
    public float firstDelay;

    private float fTimer = 5f;

    void OnEnable()
    {
        if(character)
        {
            character.gameObject.SetActive(true);
            character.Skeleton.FlipX = flipX;
            character.transform.localPosition = vStart;
        }
        
        // During firstDelay idleAnimation plays. DelayStart then plays startAnimation and hands
        // over to DelayIdle.
        if(firstDelay>0f)
        {
            if(character)
            {
                character.AnimationState.SetAnimation(0, idleAnimation, true);
            }
            StartCoroutine(DelayStart());

            // The first random switch waits 5 s past the idle handover: with firstDelay 2 and
            // idleAfter 1, idle plays until 2 s, start plays until 3 s, then idle plays, and the
            // first roll comes at 8 s.
            fTimer = 5f + idleAfter + firstDelay;
        }
        else
        {
            if(character)
            {
                character.AnimationState.SetAnimation(0, startAnimation, true);
            }
            StartCoroutine(DelayIdle());

            fTimer = 5f + idleAfter;
        }
        
    }
    void OnDisable()
    {
        if(character)
        {
            character.gameObject.SetActive(false);
        }
        
    }
    // Update is called once per frame
    void Update()
    {
        if(randomAnimation.Length>0)
        {
            fTimer -= Time.deltaTime;
            if(fTimer<=0f)
            {
                if(character)
                {
                    // Range with int arguments excludes the upper bound, so rInt is 0 or 1 with
                    // equal chance.
                    int rInt = Random.Range(0, 2);
                    if (rInt == 0)
                    {
                        character.AnimationState.SetAnimation(0, randomAnimation, true);
                    }
                    else
                    {
                        character.AnimationState.SetAnimation(0, idleAnimation, true);
                    }
                }
                // The int overload gives 3, 4, 5 or 6 seconds until the next roll.
                fTimer = Random.Range(3, 7);
            }
        }
    }

    IEnumerator DelayIdle()
    {
        yield return new WaitForSeconds(idleAfter);
        // Idle is set only if the character is still active, so it is not started on a hidden
        // character.
        if(character && character.gameObject.activeInHierarchy)
        {
            character.AnimationState.SetAnimation(0, idleAnimation, true);
        }

    }

    IEnumerator DelayStart()
    {
        yield return new WaitForSeconds(firstDelay);
        if(character)
        {
            character.AnimationState.SetAnimation(0, startAnimation, true);
        }
        StartCoroutine(DelayIdle());
    }
}
