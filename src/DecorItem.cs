/*
 * Item subclass for decor pieces. It tags itself as DECOR and, outside edit mode, raises onTap
 * after the base handling of a direct, follower or master tap. It can also blink its sprite at
 * half alpha in a loop.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public class DecorItem : Item
{
    public UnityEvent onTap;

    protected bool bStarted = false;

    protected override void OnEnable()
    {
        // Set before base.OnEnable, so any use of itemType there already sees DECOR.
        itemType = ItemType.DECOR;
        base.OnEnable();
    }

    protected override void Start()
    {
        base.Start();

        // True once base.Start has run.
        bStarted = true;
    }

    // Update is called once per frame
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
        base.OnDestroy();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
    }

    protected override void OnTap()
    {
        Debug.Log("Decor Tap");
        // Base items skip both the base tap handling and onTap.
        if (isBase)
            return;
        base.OnTap();
        if (isEditMode == false)
        {
            onTap.Invoke();
        }
    }

    protected override void OnFollowerTap()
    {
        Debug.Log("Decor Follower Tap");
        base.OnFollowerTap();
        if (isEditMode == false)
        {
            onTap.Invoke();
        }
    }

    protected override void OnMasterTap()
    {
        Debug.Log("Decor Master Tap");
        base.OnMasterTap();
        if (isEditMode == false)
        {
            onTap.Invoke();
        }
    }

    protected override void StartDrag()
    {
        base.StartDrag();
    }

    protected override void EndDrag()
    {
        base.EndDrag();
    }

    public virtual void BlinkImage(bool isOn)
    {
        if (isOn)
        {
            Color c = spriteRenderer.color;
            // Fades back and forth between the current alpha and half of it, half a second each
            // way, with no end (-1 loops).
            spriteRenderer.DOColor(new Color(c.r, c.g, c.b, c.a / 2), 0.5f).SetLoops(-1, LoopType.Yoyo);
        }
        else
        {
            // The colour goes back to opaque white before the loop is killed.
            spriteRenderer.color = Color.white;
            spriteRenderer.DOKill();
        }
    }

    public override void OnTapShopBlock()
    {
        Debug.Log("Decor Shopblock Tap");
        base.OnTapShopBlock();
    }
}
