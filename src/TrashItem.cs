/*
 * Defines a trash object that is removed either by a tap, which fades it out, or by being dropped
 * on a trash bin, which slides it into the bin. The trigger callbacks track contact with the bin:
 * entering sets trashInBin, and a coroutine one frame later stores the bin and sets finishedAnim.
 * EndDrag then moves the trash into the bin only if all three flags hold. Both paths delete the
 * saved position, tell RoomManager the trash is gone and destroy the object. The trash's position
 * is kept in PlayerPrefs under its item id.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;

public class TrashItem : Item
{
    public int indexInList = -1;

    public int idTrashType;
    public int idTrashPos;

    [SerializeField]
    private GameObject _animPrefab;

    [SerializeField]
    private float timeToClear = 1f;

    private GameObject animatorGameObj;

    private bool isDragging;
    private bool endDrag;

    private bool trashInBin;
    private bool finishedAnim;

    private Animator _animator;
    private bool deletedTrash;
    private bool clearing;

    private TrashBinItem trashBinItem;

    private Coroutine trashBinCoroutin;

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    protected override void Start()
    {
        base.Start();
        _animator = GetComponent<Animator>();
    }

    protected override void Update()
    {
        base.Update();
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();
    }

    protected override void OnDestroy()
    {
        // After the trash has been removed by either path, the base OnDestroy and OnDisable are
        // skipped.
        if (!deletedTrash)
        {
            base.OnDestroy();
        }
    }

    protected override void OnDisable()
    {
        if (!deletedTrash)
        {
            base.OnDisable();
        }
    }

    protected override void OnTap()
    {
        base.OnTap();

        // MOVEABLE_ALL items are not cleared by a tap, and a trash already fading is cleared once.
        if(moveType == MoveType.MOVEABLE_ALL || clearing)
        {
            return;
        }

        clearing = true;
        StartCoroutine(ClearTrash(timeToClear));

        // Runs right after the coroutine starts, once the clean sound has played but before any
        // fading.
        RoomSceneUI.Instance.CheckOrderTrash(this);
    }

    private IEnumerator ClearTrash(float inTime)
    {
        float timeRun = inTime;
        // The fade takes countFaded steps of inTime / 20 each. With timeToClear at 1, that is a
        // step every 0.05 s, each lowering alpha by a twentieth of its starting value.
        int countFaded = 20;
        float alpha = spriteRenderer.color.a;

        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.cleanTrashSound);

        while (inTime > 0)
        {
            yield return new WaitForSeconds(timeRun/countFaded);

            inTime -= timeRun/countFaded;

            spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, spriteRenderer.color.a - alpha / countFaded);
        }

        if(animatorGameObj != null)
        {
            Destroy(animatorGameObj);
        }

        RemoveData();
        deletedTrash = true;
        RoomManager.Instance.RemoveTrashType(idTrashType, idTrashPos);
        Destroy(gameObject);
    }

    protected override void StartDrag()
    {
        base.StartDrag();
        isDragging = true;
        finishedAnim = false;
    }

    protected override void EndDrag()
    {
        base.EndDrag();
        isDragging = false;
        // endDrag is true only during the PutTrashIntoBin call, so a drop counts only when it
        // comes from EndDrag.
        endDrag = true;
        PutTrashIntoBin();
        endDrag = false;

        finishedAnim = false;
    }

    public override void OnTapShopBlock()
    {
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        if (col.tag.Equals("trashbin"))
        {
            if (!trashInBin)
            {
                trashInBin = true;
            }

            finishedAnim = false;
            trashBinCoroutin = StartCoroutine(WaitTrashBinFinishAnimation(col.GetComponent<TrashBinItem>()));
        }
    }

    private void OnTriggerStay2D(Collider2D col)
    {
        if (col.tag.Equals("trashbin"))
        {   
            // While dragging over the bin, the wait is restarted each frame until finishedAnim is
            // set, and the bin shows its touched material. When not dragging, the bin is closed.
            if (isDragging)
            {
                if (!finishedAnim)
                {
                    trashBinCoroutin = StartCoroutine(WaitTrashBinFinishAnimation(col.GetComponent<TrashBinItem>()));
                }
                col.GetComponent<TrashBinItem>().RunTrashBinAnimation();
            }
            else
            {
                col.GetComponent<TrashBinItem>().RunTrashBinClose();
            }
        }
    }

    private void OnTriggerExit2D(Collider2D col)
    {
        if (col.tag.Equals("trashbin"))
        {
            if (trashInBin)
            {
                trashInBin = false;
            }
            
            // Leaving the bin clears both flags, so a drop after leaving does nothing.
            finishedAnim = false;
            col.GetComponent<TrashBinItem>().RunTrashBinClose();
        }
    }

    private IEnumerator WaitTrashBinFinishAnimation(TrashBinItem trashBin)
    {
        // Waits one frame, so a drop in the same frame as entering the bin does not count.
        yield return null;
        trashBinItem = trashBin;

        if (!finishedAnim)
        {
            finishedAnim = true;
        }
    }

    private void PutTrashIntoBin()
    {
        if (endDrag && trashInBin && finishedAnim)
        {
            RemoveData();
            deletedTrash = true;

            RoomManager.Instance.RemoveTrashType(idTrashType, idTrashPos);

            // The trash is parented to the bin and drawn only inside the mask. It is then tweened
            // to the bin's position over 0.4 s and destroyed when the tween completes.
            transform.parent = trashBinItem.transform;

            spriteRenderer.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;

            transform.DOMove(trashBinItem.transform.position, .4f).OnComplete(()=>{
                Destroy(gameObject);
            });
        }
    }




    public override void LoadData()
    {
        // When no position is saved, the current position is kept.
        transform.position = GetVector3(PlayerPrefs.GetString(
            itemID + "_Position",
            PositionString()));
    }

    public override void SaveData()
    {
        PlayerPrefs.SetString(itemID + "_Position", PositionString());
    }

    // "(x,y,z)" as GetVector3 reads it: the invariant culture, each number in full.
    private string PositionString()
    {
        return string.Format(CultureInfo.InvariantCulture, "({0:R},{1:R},{2:R})", transform.position.x, transform.position.y, transform.position.z);
    }

    public override void RemoveData()
    {
        if (PlayerPrefs.HasKey(itemID + "_Position"))
        {
            PlayerPrefs.DeleteKey(itemID + "_Position");
        }
    }
}
