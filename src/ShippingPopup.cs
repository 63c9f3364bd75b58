/*
 * Drives a popup in which a vehicle (mainMove) crosses the screen and either collects item images
 * from their places in the scene or drops them there. Start caches each item's mover, parent and
 * local position, along with the vehicle's starting point. For a collect, ShowShipping sets items
 * on their targets and then enables them one by one. Update then pulls each enabled item toward
 * the vehicle. For a release, ShowShippingRelease loads the items on the vehicle and a DOTween
 * sequence detaches each in turn and tweens it to its target. Both shows hide the popup through
 * Close after 3 seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ShippingPopup : MonoBehaviour
{
    public Transform mainMove;
    public Transform followMove;
    public Vector3 followOffset;

    public Image[] tasks;
    public ParticleSystem dropFx;

    Transform[] taskTransforms;
    Transform[] taskParents;
    Vector3[] vTaskOrgs;
    Vector3 vOrg;
    Vector3[] vVels;

    bool bStarted = false;
    /// <summary>
    /// Both flag arrays have eight entries and are indexed by task, so the code expects at most
    /// eight tasks.
    /// </summary>
    bool[] canStartCollect = new bool[8];
    bool[] fxStarted = new bool[8];

    bool canStartRelease = false;

    void Start()
    {
        // A show can run Start before Unity does, so this guard makes Unity's later call return
        // early instead of reading vOrg after mainMove has already moved.
        if (bStarted)
        {
            return;
        }

        taskTransforms = new Transform[tasks.Length];
        taskParents = new Transform[tasks.Length];
        vTaskOrgs = new Vector3[tasks.Length];
        vVels = new Vector3[tasks.Length];
        for (int i = 0; i < tasks.Length; i++)
        {
            // The moved object is each image's parent, so the image and its siblings travel
            // together. Its own parent and place are kept so a release can load it again.
            taskTransforms[i] = tasks[i].transform.parent;
            taskParents[i] = taskTransforms[i].parent;
            vTaskOrgs[i] = taskTransforms[i].localPosition;
        }
        // Only x changes during a show; vOrg supplies the y and z for every run.
        vOrg = mainMove.position;
        bStarted = true;
    }

    void Update()
    {
        if (this.gameObject.activeInHierarchy)
        {
            for (int i = 0; i < taskTransforms.Length; i++)
            {
                if (canStartCollect[i])
                {
                    if (taskTransforms[i].gameObject.activeInHierarchy)
                    {
                        // A distant item closes in with a 0.2 s smooth time. Within 2 units the
                        // time drops to 0.05, so it snaps onto the vehicle 0.5 units to its right.
                        // fxStarted lets the effect and sound fire once per item per show.
                        if ((mainMove.position - taskTransforms[i].position).magnitude > 2f)
                        {
                            taskTransforms[i].position = Vector3.SmoothDamp(taskTransforms[i].position,
                                mainMove.position + (new Vector3(0.5f, 0, 0)),
                                ref vVels[i],
                                0.2f);
                        }
                        else
                        {
                            taskTransforms[i].position = Vector3.SmoothDamp(taskTransforms[i].position,
                                mainMove.position + (new Vector3(0.5f, 0, 0)),
                                ref vVels[i],
                                0.05f);

                            if (fxStarted[i] == false)
                            {
                                fxStarted[i] = true;
                                dropFx.Play();

                                SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.shippingItemSound);
                            }
                        }
                    }
                }
            }
        }
        if (followMove != null)
        {
            // Runs every frame, even while the popup is hidden, keeping the follower at a fixed
            // offset from the vehicle.
            followMove.position = mainMove.position + followOffset;
        }
    }
    public void ShowShipping(int count, Sprite[] sprites, Transform[] targets)
    {
        if (!bStarted)
        {
            Start();
        }

        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.shippingSound);

        // sprites and targets need at least count entries. Each item is placed on its target and
        // the target is then hidden, so the item stands in for it until its collect flag lets
        // Update pull it in.
        for (int i = 0; i < count; i++)
        {
            taskTransforms[i].gameObject.SetActive(true);
            tasks[i].sprite = sprites[i];
            taskTransforms[i].position = targets[i].position;

            canStartCollect[i] = false;
            fxStarted[i] = false;
        }

        for (int i = count; i < taskTransforms.Length; i++)
        {
            taskTransforms[i].gameObject.SetActive(false);
            canStartCollect[i] = false;
            fxStarted[i] = false;
        }
        for (int i = 0; i < count; i++)
        {
            targets[i].gameObject.SetActive(false);
        }

        // The x range is the screen width × 0.6 × 0.01. On a 1080-pixel-wide screen the vehicle
        // runs from -6.48 to 6.48 over 3 s at constant speed.
        mainMove.position = new Vector3(-Screen.width * 0.6f * 0.01f, vOrg.y, vOrg.z);

        mainMove.DOMove(new Vector3(Screen.width * 0.6f * 0.01f, vOrg.y, vOrg.z), 3f).SetEase(Ease.Linear);

        // The wait grows by 0.2 s per unused slot. With 8 slots and count 3 it is 1.4 s, and items
        // are then enabled at 0.2 s steps.
        Sequence sequence = DOTween.Sequence().AppendInterval(0.4f + (taskTransforms.Length - count) * 0.2f).AppendCallback(() =>
        {
        });
        for (int i = 0; i < count; i++)
        {
            // Enables items last to first: with count 3 the order is 2, 1, 0.
            int j = count - 1 - i;
            sequence.AppendInterval(0.2f).AppendCallback(() =>
            {
                canStartCollect[j] = true;
            });
        }

        // The object must be active before StartCoroutine, because Unity cannot start a coroutine
        // on an inactive GameObject.
        gameObject.SetActive(true);

        StartCoroutine(DelayClose(3f));
    }
    public void ShowShippingRelease(int count, Sprite[] sprites, Transform[] targets)
    {
        if (!bStarted)
        {
            Start();
        }

        canStartRelease = false;

        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.shippingReleaseSound);

        for (int i = 0; i < count; i++)
        {
            taskTransforms[i].gameObject.SetActive(true);
            // An earlier release left the item on the popup at its target; it rides the vehicle
            // again.
            taskTransforms[i].SetParent(taskParents[i]);
            taskTransforms[i].localPosition = vTaskOrgs[i];
            tasks[i].sprite = sprites[i];
            tasks[i].GetComponent<NativeSizeScale>().SetNativeSize();
        }

        for (int i = count; i < taskTransforms.Length; i++)
        {
            taskTransforms[i].gameObject.SetActive(false);
        }

        mainMove.position = new Vector3(-Screen.width * 0.6f * 0.01f, vOrg.y, vOrg.z);

        mainMove.DOMove(new Vector3(Screen.width * 0.6f * 0.01f, vOrg.y, vOrg.z), 3f).SetEase(Ease.Linear);

        Sequence sequence = DOTween.Sequence().AppendInterval(0.4f + (taskTransforms.Length - count) * 0.2f).AppendCallback(() =>
        {
            canStartRelease = true;
        });

        for (int i = 0; i < count; i++)
        {
            // Copies the loop index so each callback keeps its own value rather than the final
            // one.
            int j = i;
            sequence.AppendInterval(0.2f).AppendCallback(() =>
            {
                taskTransforms[j].gameObject.SetActive(true);
                tasks[j].sprite = sprites[j];
                tasks[j].GetComponent<NativeSizeScale>().SetNativeSize();
                // Reparenting to the popup stops the item riding the vehicle. The item then tweens
                // to its target in 0.5 s, and each item needs a child named "DropFx".
                taskTransforms[j].SetParent(transform);
                var _dropFx = taskTransforms[j].Find("DropFx").GetComponent<ParticleSystem>();
                taskTransforms[j].DOMove(targets[j].position, 0.5f).OnComplete(() =>
                {
                    _dropFx.Play();
                    SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.shippingItemSound);
                });
            });
        }

        // With 8 slots and count 3, ShowDecorTask runs 1.4 + 0.6 + 1.8 = 3.8 s after the show
        // starts.
        sequence.AppendInterval(1.8f).AppendCallback(() =>
        {
            RoomSceneUI.Instance.ShowDecorTask();
        });

        gameObject.SetActive(true);

        StartCoroutine(DelayClose(3f));
    }

    /// <summary>
    /// Clearing the flags stops Update from pulling items, and the next show starts with every
    /// effect unplayed.
    /// </summary>
    public void Close()
    {
        gameObject.SetActive(false);
        for (int i = 0; i < canStartCollect.Length; i++)
        {
            canStartCollect[i] = false;
            fxStarted[i] = false;
        }
        canStartRelease = false;
    }

    /// <summary>
    /// Each show starts its own timer.
    /// </summary>
    IEnumerator DelayClose(float delay)
    {
        yield return new WaitForSeconds(delay);
        Close();
    }
}
