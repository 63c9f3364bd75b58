/*
 * Defines a trash bin that ignores taps and drags. While trash is dragged over it, the bin swaps
 * its sprite to the touched material until it is closed again.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public class TrashBinItem : Item
{
    private int tweenID = 123;
    public Material materialTouched;

    private bool hadTrash;

    private BoxCollider2D _collider;

    private Animator _animator;
    private bool isRunningAnim = false;
    private Material materialNormal;


    private const string TRASH_BIN_ANIMATION    = "TrashBin_anim";
    private const string TRASH_BIN_IDLE         = "TrashBinIdle";
    private const string TRASH_BIN_CLOSE        = "TrashBinClose";

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    protected override void Start()
    {
        base.Start();
        _animator = GetComponent<Animator>();
        // Keeps the material the sprite starts with, so RunTrashBinClose can put it back.
        materialNormal = spriteRenderer.material;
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
        base.OnDestroy();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
    }

    /// <summary>
    /// Left empty so the base tap handling does not run for the bin.
    /// </summary>
    protected override void OnTap()
    {
        
    }

    protected override void StartDrag()
    {
        
    }

    protected override void EndDrag()
    {
        
    }

    public override void OnTapShopBlock()
    {
    }

    public void RunTrashBinAnimation()
    {
        // The flag keeps the material from being set again every frame while trash stays over the
        // bin; RunTrashBinClose clears it.
        if (!isRunningAnim)
        {
            isRunningAnim = true;
            spriteRenderer.material = materialTouched;
        }
    }

    public void RunTrashBinIdle()
    {
    }

    public void RunTrashBinClose()
    {
        isRunningAnim = false;
        spriteRenderer.material = materialNormal;
    }
}
