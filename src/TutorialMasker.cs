using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// TUTORIAL MASKER
/// Untuk pengguna yang mau membuat tutorial berbentuk spotlight (memberi highlight putih pada bagian tertentu
///
/// ---------------------------------------------------------------------------------------------------------
/// CARA PAKAI
///
/// -   Mepet Canvas :
///         (kebutuhan untuk memadamkan kecerahan canvas mepet)
///         
///         Buat sebuah Image.
///         Pada Image tersebut, klik Add Component lalu cari TutorialMasker.
///
/// -   10spt
///         (masker dibawah canvas (menggunakan Graphic Raycaster))
///
///         Buat sebuah GameObject kosong bernama TutorialMasker.
///         Pada GameObject tersebut, klik Add Component lalu cari TutorialMasker.
///
/// Taruh komponen tersebut pada hierarki yang pas, 
/// lalu set Mask Position dan Mask Size sesuai dengan kebutuhan.
///
/// Jika posisi masker selalu berada pada komponen tertentu (misalnya highlight), gunakan function SetTransformToFollow(Transform).
/// ---------------------------------------------------------------------------------------------------------

[RequireComponent(typeof(Image))]
public class TutorialMasker : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler {
    public enum ClickRange {
        Rectangle,
        Round
    }

    // Posisi dan ukuran masker di dalam canvas (mengikuti kaidah anchor (misal, persentase (0f - 1f))
    // Jika masker mau diletakkan di bawah canvas sortingnya, gunakan posisi absolut. Jika masker mau dimepet, gunakan anchor
    public Vector2 maskPosition = new Vector2(0, 0);                                                // Mask position relative to mask pivot
    public Vector2 maskSize = new Vector2(100f, 100f);                                              // Size in Pixels Pre-Zoom
    public Transform transformToFollow;                                                             // Optional: Transform yang diikuti posisi masker (biasanya highlight)
    public Vector3 followOffset = Vector3.zero;                                                     // Optional: Offset posisi masker dari transform yang diikuti
    public Vector2 maskPosition2 = new Vector2(0, 0);                                               // Posisi masker kedua
    public Vector2 maskSize2 = new Vector2(100f, 100f);                                             // Ukuran masker kedua
    public Transform transformToFollow2;                                                            // Optional: Transform yang diikuti posisi masker kedua
    public Texture maskTexture;                                                                     // Tekstur masker

    public Rect clickableRect = new Rect();                                                         // Daerah yang bisa diklik (dihitung otomatis)
    public float clickableScale = 1f;                                                               // Skala daerah yang bisa diklik
    public Rect clickableRect2 = new Rect();                                                        // Daerah kedua yang bisa diklik (dihitung otomatis)
    public float clickableScale2 = 1f;                                                              // Skala daerah kedua yang bisa diklik

    public float roundRadius = 0f;
    public float roundRadius2 = 0f;
    /// <summary>
    /// The capsule settings are shared by both spots. They are used only when that spot's round
    /// radius is 0 and both capsule length and radius are above 0. capsuleLength is measured from
    /// tip to tip.
    /// </summary>
    public float capsuleRadius = 0f;
    public float capsuleLength = 0f;
    public float capsuleAngle = 0f;

    /// <summary>
    /// This is shared by both spots. Setting either follow target overwrites it, and that changes
    /// how the other follow target is projected as well.
    /// </summary>
    private bool isOverlay = true;                                                                  // bool default tipe tutorial mask
    private float canvasScaleBack = 1f;                                                             // scale default masker tutorial
    private GameObject lastestCast;                                                                 // object yang terakhir kali menerima drag
    public Camera camera;

    // Internal statuses
    private Vector2 prevMaskSize = new Vector2(0, 0);
    private Vector2 prevMaskPosition = new Vector2(0, 0);
    private Vector3 prevFollowPosition = new Vector3(0, 0);
    private Vector2 prevMaskSize2 = new Vector2(0, 0);
    private Vector2 prevMaskPosition2 = new Vector2(0, 0);
    private Vector3 prevFollowPosition2 = new Vector3(0, 0);

    private Material material;
    [HideInInspector]
    public Image image;

    private void Awake() {
        // Initialize components
        image = GetComponent<Image>();
    }

    private void Start() {
        // Retrieve material from image component
        material = image.material;

        // Apply initial mask size and position
        Vector4 maskOffset = material.GetVector("_MaskOffset");
        maskOffset.z = maskSize.x;
        maskOffset.w = maskSize.y;
        material.SetVector("_MaskOffset", maskOffset);
        material.SetTextureOffset("_MaskTex", -maskPosition);

        // Storing the applied values keeps the first Update from applying them again.
        prevMaskSize = maskSize;
        prevMaskPosition = maskPosition;

        if (camera == null) {
            camera = Camera.main;
        }

        if (transformToFollow != null) {
            // Sementara khusus untuk paket canvas beta, Canvas sortingLayerNameal ScreenSpace
            // untuk dapat menampilkan tutorial di layer lebih tinggi daripada ScreenSpaceCamera
            Canvas canvas = transformToFollow.root.GetComponent<Canvas>();
            // Only a ScreenSpaceOverlay root canvas uses the transform position directly. Other
            // canvases, or a root with no canvas, are projected through the camera.
            if (canvas) {
                isOverlay = (canvas.renderMode == RenderMode.ScreenSpaceOverlay);
            }
            else {
                isOverlay = false;
            }
        }

        if (maskTexture) {
            material.SetTexture("_MaskTex", maskTexture);
        }

        //Approximate back scale value used by this masker for other canvas 10Spt
        canvasScaleBack = 1f / transform.root.localScale.x;
        //Disable self, the masker will be enabled if state wants to use masker
        image.enabled = false;

        // The clickable rectangle is centred on maskPosition and scaled around that centre. For
        // example, position (0,0), size (100,100) and scale 1.2 give x = -60, y = -60, w = 120, h
        // = 120. Every place that changes size, position or scale rebuilds it with this same
        // formula.
        clickableRect = new Rect(
            maskPosition.x - maskSize.x * 0.5f * clickableScale,
            maskPosition.y - maskSize.y * 0.5f * clickableScale,
            maskSize.x * clickableScale,
            maskSize.y * clickableScale);

    }

    private void Update() {
        // Update the mask dynamically
        // Update mask size
        bool bCompareApply = false;
        Vector2 diff = maskSize - prevMaskSize;
        // A squared threshold of 0.0001 means changes smaller than 0.01 units are ignored.
        if (diff.sqrMagnitude > 0.0001f) {
            Vector4 maskOffset = material.GetVector("_MaskOffset");
            maskOffset.z = maskSize.x;
            maskOffset.w = maskSize.y;
            material.SetVector("_MaskOffset", maskOffset);

            prevMaskSize = maskSize;

            clickableRect = new Rect(
                maskPosition.x - maskSize.x * 0.5f * clickableScale,
                maskPosition.y - maskSize.y * 0.5f * clickableScale,
                maskSize.x * clickableScale,
                maskSize.y * clickableScale);
        }

        // Update the position of the mask image
        // Only applies to UI driven objects
        if (transformToFollow != null) {
            var targetWorldPos = transformToFollow.position;                // World position

            // Offset position based on pivot
            var rectTransform = transformToFollow.GetComponent<RectTransform>();
            Vector3 pivotOffset = Vector2.zero;
            if (rectTransform != null) {
                // This offset moves the followed point from the pivot to the rect centre. A pivot
                // of (0,0) with sizeDelta (200,100) gives an offset of (100,50).
                var pivotOffsetRelative = new Vector2(.5f, .5f) - rectTransform.pivot;
                pivotOffset = new Vector3(pivotOffsetRelative.x * rectTransform.sizeDelta.x, pivotOffsetRelative.y * rectTransform.sizeDelta.y, 0f);
            }
            targetWorldPos += pivotOffset;

            // If using overlay, the mask will use canvas space
            if (!isOverlay) {
                if (camera == null) {
                    // Falls back to the tutorial camera when there is no main camera. Projection
                    // needs a non-null camera here.
                    camera = TutorialManager.Instance.tutorialCamera;
                }
                // On non-overlay canvases, the pivot offset is scaled by 0.01 before it is added
                // to the world position and projected to the screen.
                targetWorldPos = camera.WorldToScreenPoint(transformToFollow.position + pivotOffset * 0.01f);
            }

            // Recalculate mask position
            targetWorldPos -= new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, targetWorldPos.z);
            // Divides by the root's x scale so the position matches the unscaled mask space. With
            // a root scale of 0.5, a screen offset of (100,0) becomes (200,0).
            targetWorldPos *= canvasScaleBack;

            // followOffset applies only to the first spot; the second follow has no offset.
            maskPosition = targetWorldPos + followOffset;

            prevFollowPosition = transformToFollow.position;
        }

        // Update the texture in the mask
        bCompareApply = false;
        diff = maskPosition - prevMaskPosition;
        if (diff.sqrMagnitude > 0.0001f) {
            material.SetTextureOffset("_MaskTex", -maskPosition);

            prevMaskPosition = maskPosition;

            clickableRect = new Rect(
                maskPosition.x - maskSize.x * 0.5f * clickableScale,
                maskPosition.y - maskSize.y * 0.5f * clickableScale,
                maskSize.x * clickableScale,
                maskSize.y * clickableScale);

            // This forces the second spot's relative offset to be recomputed below, even when
            // maskPosition2 itself has not moved.
            bCompareApply = true;
        }

        // Update mask size
        diff = maskSize2 - prevMaskSize2;
        if (diff.sqrMagnitude > 0.0001f) {
            Vector4 maskOffset = material.GetVector("_MaskOffset2");
            maskOffset.z = maskSize2.x;
            maskOffset.w = maskSize2.y;
            material.SetVector("_MaskOffset2", maskOffset);

            prevMaskSize2 = maskSize2;

            clickableRect2 = new Rect(
                maskPosition2.x - maskSize2.x * 0.5f * clickableScale2,
                maskPosition2.y - maskSize2.y * 0.5f * clickableScale2,
                maskSize2.x * clickableScale2,
                maskSize2.y * clickableScale2);
        }

        // Condition: Update the position of the mask image
        // Only applies to UI driven objects
        if (transformToFollow2 != null) {
            var targetWorldPos = transformToFollow2.position;                // World position

            // Offset position based on pivot
            var rectTransform = transformToFollow2.GetComponent<RectTransform>();
            Vector3 pivotOffset = Vector2.zero;
            if (rectTransform != null) {
                var pivotOffsetRelative = new Vector2(.5f, .5f) - rectTransform.pivot;
                pivotOffset = new Vector3(pivotOffsetRelative.x * rectTransform.sizeDelta.x, pivotOffsetRelative.y * rectTransform.sizeDelta.y, 0f);
            }
            targetWorldPos += pivotOffset;

            // If using overlay, the mask will use canvas space
            if (!isOverlay) {
                if (camera == null) {
                    camera = TutorialManager.Instance.tutorialCamera;
                }
                targetWorldPos = camera.WorldToScreenPoint(transformToFollow2.position + pivotOffset * 0.01f);
            }

            // Recalculate mask position
            targetWorldPos -= new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, targetWorldPos.z);
            targetWorldPos *= canvasScaleBack;

            maskPosition2 = targetWorldPos;

            prevFollowPosition2 = transformToFollow2.position;
        }

        // Update the texture in the mask
        if (!bCompareApply) {
            diff = maskPosition2 - prevMaskPosition2;
            if (diff.sqrMagnitude > 0.0001f) {
                bCompareApply = true;
            }
        }
        if(bCompareApply) {
            Vector4 maskOffset = material.GetVector("_MaskOffset2");
            // _MaskOffset2.xy holds the second spot relative to the first, not its absolute
            // position. So it has to be rewritten whenever either position moves, which is why a
            // change of the first position also sets bCompareApply.
            maskOffset.x = maskPosition2.x - maskPosition.x;
            maskOffset.y = maskPosition2.y - maskPosition.y;
            material.SetVector("_MaskOffset2", maskOffset);
        
            prevMaskPosition2 = maskPosition2;

            clickableRect2 = new Rect(
            maskPosition2.x - maskSize2.x * 0.5f * clickableScale2,
            maskPosition2.y - maskSize2.y * 0.5f * clickableScale2,
            maskSize2.x * clickableScale2,
            maskSize2.y * clickableScale2);
        }

    }

    public void Show()
    {
        image.enabled = true;
    }
    //cover the screen with raycast target block to execute command
    public void ShowCoverScreen()
    {
        // The follow target is cleared first, so Update cannot move maskPosition back onto it.
        transformToFollow = null;
        maskPosition = Vector2.zero;
        // The scale and position must be set before SetMaskSize, because SetMaskSize builds
        // clickableRect from their current values.
        SetClickableScale(1f);
        // Both sides use Screen.width. Centred at (0,0), this spans ±width/2 on each axis.
        SetMaskSize(new Vector2(Screen.width, Screen.width));
        SetRoundClickableRadius(0);
        image.enabled = true;

        transformToFollow2 = null;
        maskPosition2 = Vector2.zero;
        // Same order as for the first spot. A zero second size leaves clickableRect2 empty, and
        // Rect.Contains never matches a zero-width rect.
        SetSecondClickableScale(1f);
        SetSecondMaskSize(Vector2.zero);
        SetSecondRoundClickableRadius(0);
    }
    public void Hide()
    {
        image.enabled = false;
    }
    public bool IsShowing()
    {
        return image.enabled;
    }

    // Hanya bisa di-set melalui kode karena jika melalui editor, sulit menghitung posisi yang seharusnya
    public void SetTransformToFollow(Transform follow) {
        // The field is assigned before the null check, so null stops following but leaves
        // maskPosition where it was.
        this.transformToFollow = follow;
        if (follow == null)
            return;
        // Sementara khusus untuk paket canvas beta, Canvas sortingLayerNameal ScreenSpace
        // untuk dapat menampilkan tutorial di layer lebih tinggi daripada ScreenSpaceCamera
        var canvas = transformToFollow.root.GetComponent<Canvas>();
        if (canvas) {
            isOverlay = (canvas.renderMode == RenderMode.ScreenSpaceOverlay);
        }
        else {
            isOverlay = false;
        }
        // Initial mask position
        var targetWorldPos = transformToFollow.position;
        if (!isOverlay) {
            if (camera == null) {
                camera = TutorialManager.Instance.tutorialCamera;
            }
            // The initial position leaves out the pivot offset and followOffset. Update adds them
            // on the next frame.
            targetWorldPos = camera.WorldToScreenPoint(transformToFollow.position);
        }
        targetWorldPos -= new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, targetWorldPos.z);

        // New scaling applied, make the tutorial stay where it is at 10SPT scale
        targetWorldPos *= canvasScaleBack;

        maskPosition = targetWorldPos;

        prevFollowPosition = transformToFollow.position;

        material.SetTextureOffset("_MaskTex", -maskPosition);

        // Storing the position here stops Update from reapplying the texture offset on the next
        // frame.
        prevMaskPosition = maskPosition;

        clickableRect = new Rect(
            maskPosition.x - maskSize.x * 0.5f * clickableScale,
            maskPosition.y - maskSize.y * 0.5f * clickableScale,
            maskSize.x * clickableScale,
            maskSize.y * clickableScale);

    }

    public void SetMaskSize(Vector2 newSize) {
        maskSize = newSize;

        Vector4 maskOffset = material.GetVector("_MaskOffset");
        maskOffset.z = maskSize.x;
        maskOffset.w = maskSize.y;
        material.SetVector("_MaskOffset", maskOffset);

        prevMaskSize = maskSize;

        clickableRect = new Rect(
            maskPosition.x - maskSize.x * 0.5f * clickableScale,
            maskPosition.y - maskSize.y * 0.5f * clickableScale,
            maskSize.x * clickableScale,
            maskSize.y * clickableScale);

    }

    public void SetMaskTexture(Texture texture) {
        // A null texture is ignored and the current one stays.
        if (texture == null)
            return;

        maskTexture = texture;
        material.SetTexture("_MaskTex", maskTexture);
    }

    /// <summary>
    /// Any value above 0 switches the first spot to a circular hit test, which takes priority over
    /// the capsule and rectangle tests.
    /// </summary>
    public void SetRoundClickableRadius(float radius) {
        roundRadius = radius;
    }

    /// <summary>
    /// clickableRect is not rebuilt here. The rectangle test picks up the new scale only when size
    /// or position next changes, while the round test uses it right away.
    /// </summary>
    public void SetClickableScale(float scale) {
        clickableScale = scale;
    }


    // Condition: Update the position of the mask image
    // Only applies to UI driven objects
    public void SetSecondTransformToFollow(Transform follow) {
        this.transformToFollow2 = follow;
        // Clearing the second follow also collapses the second mask to zero size, so it stops
        // drawing and stops accepting input.
        if (follow == null) {
            SetSecondMaskSize(Vector2.zero);
            return;
        }
        // Sementara khusus untuk paket canvas beta, Canvas sortingLayerNameal ScreenSpace
        // untuk dapat menampilkan tutorial di layer lebih tinggi daripada ScreenSpaceCamera
        var canvas = transformToFollow2.root.GetComponent<Canvas>();
        if (canvas) {
            isOverlay = (canvas.renderMode == RenderMode.ScreenSpaceOverlay);
        } else {
            isOverlay = false;
        }
        // Initial mask position
        var targetWorldPos = transformToFollow2.position;
        if (!isOverlay) {
            if (camera == null) {
                camera = TutorialManager.Instance.tutorialCamera;
            }
            targetWorldPos = camera.WorldToScreenPoint(transformToFollow2.position);
        }
        targetWorldPos -= new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, targetWorldPos.z);

        // New scaling applied, make the tutorial stay where it is at 10SPT scale
        targetWorldPos *= canvasScaleBack;

        maskPosition2 = targetWorldPos;

        prevFollowPosition2 = transformToFollow2.position;

        Vector4 maskOffset = material.GetVector("_MaskOffset2");
        maskOffset.x = maskPosition2.x - maskPosition.x;
        maskOffset.y = maskPosition2.y - maskPosition.y;
        material.SetVector("_MaskOffset2", maskOffset);

        prevMaskPosition2 = maskPosition2;

        clickableRect2 = new Rect(
        maskPosition2.x - maskSize2.x * 0.5f * clickableScale2,
        maskPosition2.y - maskSize2.y * 0.5f * clickableScale2,
        maskSize2.x * clickableScale2,
        maskSize2.y * clickableScale2);
    }

    public void SetSecondMaskSize(Vector2 newSize) {
        maskSize2 = newSize;

        Vector4 maskOffset = material.GetVector("_MaskOffset2");
        maskOffset.z = maskSize2.x;
        maskOffset.w = maskSize2.y;
        material.SetVector("_MaskOffset2", maskOffset);

        prevMaskSize2 = maskSize2;

        clickableRect2 = new Rect(
            maskPosition2.x - maskSize2.x * 0.5f * clickableScale2,
            maskPosition2.y - maskSize2.y * 0.5f * clickableScale2,
            maskSize2.x * clickableScale2,
            maskSize2.y * clickableScale2);
    }

    public void SetSecondRoundClickableRadius(float radius) {
        roundRadius2 = radius;
    }

    public void SetSecondClickableScale(float scale) {
        clickableScale2 = scale;
    }

    public Vector3 GetMaskPosition() {
        return maskPosition;
    }

    private void ProcessPointer(PointerEventData eventData, bool isClick = true) {
        
        // Apakah tipe sementara adalah tidak bisa di touch
        if (TutorialManager.Instance.IsNoTouch)
            return;
        
        //misal tidak mengizinkan pointer click handler, dragging dipencet
        if (TutorialManager.Instance.IsDrag && isClick) {
            return;
        }

        var currentPosition = eventData.position;
        currentPosition -= new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
       
        // This puts the pointer into the same centred, scale-corrected space as maskPosition.
        currentPosition *= canvasScaleBack;


        if (roundRadius > 0) {
            if ((currentPosition - maskPosition).magnitude < roundRadius * clickableScale) {
                // The first spot does not return after casting, so one event can also reach the
                // second spot's target.
                Cast(eventData, isClick);
            }
        }
        else if (capsuleLength > 0f && capsuleRadius > 0f) {
            // Lakukan rotasi di posisi
            // The turned position is kept apart, so the second spot is tested at the pointer itself.
            Vector2 turnedPosition = Quaternion.Euler(0f, 0f, -capsuleAngle) * (currentPosition - maskPosition);
            turnedPosition += maskPosition;

            // For example, a length of 300 and a radius of 50 give a 200-long middle section with
            // circle centres at ±100. The rectangle then has its corner at (-100,-50) and measures
            // 200x100.
            float rectLength = capsuleLength - 2 * capsuleRadius;
            var circlePos1 = maskPosition + new Vector2(-rectLength * .5f, 0);
            var circlePos2 = maskPosition + new Vector2(rectLength * .5f, 0);
            if ((turnedPosition - circlePos1).magnitude < capsuleRadius || (turnedPosition - circlePos2).magnitude < capsuleRadius) {
                Cast(eventData, isClick);
            }
            else {
                var rectBottomLeft = maskPosition + new Vector2(-rectLength * .5f, -capsuleRadius);
                var rect = new Rect(rectBottomLeft, new Vector2(rectLength, 2 * capsuleRadius));
                if (rect.Contains(turnedPosition)) {
                    Cast(eventData, isClick);
                }
            }
        }
        else if (clickableRect.Contains(currentPosition)) {
            Cast(eventData, isClick);
        }

        if (roundRadius2 > 0) {
            if ((currentPosition - maskPosition2).magnitude < roundRadius2 * clickableScale2) {
                Cast2(eventData, isClick);
                return;
            }
        }
        else if (capsuleLength > 0f && capsuleRadius > 0f) {
            // Lakukan rotasi di posisi
            currentPosition = Quaternion.Euler(0f, 0f, -capsuleAngle) * (currentPosition - maskPosition2);
            currentPosition += maskPosition2;

            float rectLength = capsuleLength - 2 * capsuleRadius;
            var circlePos1 = maskPosition2 + new Vector2(-rectLength * .5f, 0);
            var circlePos2 = maskPosition2 + new Vector2(rectLength * .5f, 0);
            if ((currentPosition - circlePos1).magnitude < capsuleRadius || (currentPosition - circlePos2).magnitude < capsuleRadius) {
                Cast2(eventData, isClick);
                return;
            }
            else {
                var rectBottomLeft = maskPosition2 + new Vector2(-rectLength * .5f, -capsuleRadius);
                var rect = new Rect(rectBottomLeft, new Vector2(rectLength, 2 * capsuleRadius));
                if (rect.Contains(currentPosition)) {
                    Cast2(eventData, isClick);
                    return;
                }
            }
        }
        else if (clickableRect2.Contains(currentPosition)) {
            Cast2(eventData, isClick);
        }

    }

    public void OnPointerClick(PointerEventData eventData) {
        ProcessPointer(eventData);
    }
    
    private void Cast(PointerEventData eventData, bool isClick = true) {
        Transform currentTargetTransform = TutorialManager.Instance.GetCurrentStepTransform();

        bool bIsCheckpoint = false;
        // With no step transform, input is forwarded only when the step is a checkpoint step.
        if (currentTargetTransform == null) {
            //Checkpoint only need to check checkpoint list
            if (TutorialManager.Instance.IsCheckpoint) {
                bIsCheckpoint = true;
            } else {
                return;
            }
        }

		// Cast uses IsNotUI to choose between a 2D physics ray and an EventSystem raycast.
		List<GameObject> hitList = new List<GameObject>();
		//Default touching UI (Overlay)
		if (TutorialManager.Instance.IsNotUI) {
			//Hardcode bcs the assertion is to a limited area, static object is made in a certain sorting layer (getraycastnonalloc akan return tidak ada object (0) jika ray tidak span ke dalam contact box karena ray bersifat fisik
			//When the interaction is only limited to only one object, maybe this is fine for use since it only contain 1
			RaycastHit2D[] results = new RaycastHit2D[10];
            if (camera == null)
            {
                camera = TutorialManager.Instance.tutorialCamera;
            }
            int numObject = Physics2D.GetRayIntersectionNonAlloc (camera.ScreenPointToRay (eventData.position), results);
			for (int i = 0; i < numObject; i++) {
				hitList.Add (results [i].transform.gameObject);
			}
        }
		else {
			//Untuk UIElement
			List<RaycastResult> raycastResults = new List<RaycastResult> ();
			EventSystem.current.RaycastAll (eventData, raycastResults);
			for (int i = 0; i < raycastResults.Count; i++) {
				hitList.Add (raycastResults[i].gameObject);
            }

		}
      
		if (hitList.Count > 0) {
            if (bIsCheckpoint && currentTargetTransform == null)
            {
                for (var z = 0; z < hitList.Count; z++)
                {
                    var hitedObject = hitList[z];
                    // The overlay's own image is also hit by the UI raycast, so it is skipped to
                    // avoid sending the event back to itself.
                    if (hitedObject.gameObject != this.gameObject)
                    {
                        // Only objects in the current step's checkpoint list receive the event.
                        Transform[] checkpoints = TutorialManager.Instance.GetCurrentStepCheckpoints();
                        if (checkpoints == null)
                            continue;

                        for (var k = 0;  k < checkpoints.Length; k++)
                        {
                            Transform currentCheckpoint = checkpoints[k];
                            if (currentCheckpoint == null)
                                continue;
                        
                            if (hitedObject.gameObject == this.gameObject)
                                continue;

                            if (hitedObject.gameObject == currentCheckpoint.gameObject)
                            {
                                // Selection is set before the handler runs, so the target is
                                // already selected when it handles the event.
                                EventSystem.current.SetSelectedGameObject(hitedObject, eventData);
                                if (isClick) {
                                    ExecuteEvents.Execute<IPointerClickHandler>(hitedObject, eventData, ExecuteEvents.pointerClickHandler);
                                }
                                else {
                                    // Storing the target lets OnDrag and OnEndDrag send the rest
                                    // of the gesture to the object that began it.
                                    lastestCast = hitedObject;
                                    ExecuteEvents.Execute<IBeginDragHandler>(hitedObject, eventData, ExecuteEvents.beginDragHandler);
                                }
                                // This leaves only the checkpoint loop. Later hits can still
                                // match, so more than one checkpoint may receive the same event.
                                break;
                            }
                        }
                    }
                }

            }
            else
            {
                for (var z = 0; z < hitList.Count; z++)
                {
                    var hitedObject = hitList[z];
                    if (hitedObject.gameObject != this.gameObject)
                    {	

                        //Ini dibuat demikian untuk keperluan tutorial
                        //Karena misal ada objek transform dengan child tanpa ada collider padahal printah tutorialnya mengklik transform di parentnya
                        
                        if (hitedObject.gameObject == currentTargetTransform.gameObject || hitedObject.gameObject.transform.parent == currentTargetTransform)
                        {

                            EventSystem.current.SetSelectedGameObject(hitedObject, eventData);
                            if (isClick) {
                                // Clicks on such a child go to the parent. Drags still go to the
                                // child itself.
                                if (hitedObject.gameObject.transform.parent == currentTargetTransform) {
                                    ExecuteEvents.Execute<IPointerClickHandler>(hitedObject.gameObject.transform.parent.gameObject, eventData, ExecuteEvents.pointerClickHandler);
                                    return;
                                }
                                ExecuteEvents.Execute<IPointerClickHandler>(hitedObject, eventData, ExecuteEvents.pointerClickHandler);
                            }
                            else {
                                lastestCast = hitedObject;
                                ExecuteEvents.Execute<IBeginDragHandler>(hitedObject, eventData, ExecuteEvents.beginDragHandler);
                            }
                            return;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Cast2 matches the allowed-move transform only exactly; children of it do not count.
    /// </summary>
    private void Cast2(PointerEventData eventData, bool isClick = true) {

        Transform currentTargetTransform = TutorialManager.Instance.GetCurrentStepAllowMoveTransform();

        if (currentTargetTransform == null) return;

        List<GameObject> hitList = new List<GameObject>();
        //Default touching UI (Overlay)
        if (currentTargetTransform.GetComponent<RectTransform>()) {
            //Untuk UIElement
            List<RaycastResult> raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, raycastResults);

            for (int i = 0; i < raycastResults.Count; i++) {
                hitList.Add(raycastResults[i].gameObject);
            }
        }
        else {
            RaycastHit2D[] results = new RaycastHit2D[10];
            if (camera == null) {
                camera = TutorialManager.Instance.tutorialCamera;
            }
            int numObject = Physics2D.GetRayIntersectionNonAlloc(camera.ScreenPointToRay(eventData.position), results);
            for (int i = 0; i < numObject; i++) {
                hitList.Add(results[i].transform.gameObject);
            }
        }

        if (hitList.Count > 0) {
            for (var z = 0; z < hitList.Count; z++) {
                var hitedObject = hitList[z];
                if (hitedObject.gameObject != this.gameObject) {

                    if (hitedObject.gameObject == currentTargetTransform.gameObject) {

                        EventSystem.current.SetSelectedGameObject(hitedObject, eventData);
                        if (isClick) {
                            ExecuteEvents.Execute<IPointerClickHandler>(hitedObject, eventData, ExecuteEvents.pointerClickHandler);
                        }
                        else {
                            lastestCast = hitedObject;
                            ExecuteEvents.Execute<IBeginDragHandler>(hitedObject, eventData, ExecuteEvents.beginDragHandler);
                        }
                        return;
                    }
                }
            }
        }
    }

    public void OnBeginDrag(PointerEventData eventData) {
        ProcessPointer(eventData, false);
    }
    public void OnDrag(PointerEventData eventData) {
        // Drag events are forwarded only if OnBeginDrag found a target inside a spot.
        if (lastestCast != null) {
            ExecuteEvents.Execute<IDragHandler>(lastestCast, eventData, ExecuteEvents.dragHandler);
        }
    }
    public void OnEndDrag(PointerEventData eventData) {
        if (lastestCast != null) {
            ExecuteEvents.Execute<IEndDragHandler>(lastestCast, eventData, ExecuteEvents.endDragHandler);
            // Clearing the target ends forwarding, so the next drag must hit a spot again.
            lastestCast = null;
        }
    }

    void OnDrawGizmosSelected() {
        // Gambarkan batasan di scene view
        Gizmos.color = Color.red;
        // The gizmos are drawn relative to this transform. They show the clickable rect's size
        // centred on maskPosition, not its stored x and y.
        var maskWorldPos = transform.position + new Vector3(maskPosition.x, maskPosition.y, 0f);
        Gizmos.DrawLine(maskWorldPos + new Vector3(-clickableRect.size.x * .5f, -clickableRect.size.y * .5f, 0f), maskWorldPos + new Vector3(-clickableRect.size.x * .5f, clickableRect.size.y * .5f, 0f));
        Gizmos.DrawLine(maskWorldPos + new Vector3(clickableRect.size.x * .5f, -clickableRect.size.y * .5f, 0f), maskWorldPos + new Vector3(clickableRect.size.x * .5f, clickableRect.size.y * .5f, 0f));
        Gizmos.DrawLine(maskWorldPos + new Vector3(-clickableRect.size.x * .5f, -clickableRect.size.y * .5f, 0f), maskWorldPos + new Vector3(clickableRect.size.x * .5f, -clickableRect.size.y * .5f, 0f));
        Gizmos.DrawLine(maskWorldPos + new Vector3(-clickableRect.size.x * .5f, clickableRect.size.y * .5f, 0f), maskWorldPos + new Vector3(clickableRect.size.x * .5f, clickableRect.size.y * .5f, 0f));
        Gizmos.DrawWireSphere(maskWorldPos, roundRadius * clickableScale);

        float rectLength = capsuleLength - 2 * capsuleRadius;

        // The positive angle here undoes the -capsuleAngle used in the hit test, so the drawing
        // matches the area that is tested.
        Quaternion rotation = Quaternion.Euler(0f, 0f, capsuleAngle);
        var circlePos1 = maskWorldPos + rotation * new Vector3(-rectLength * .5f, 0, 0);
        var circlePos2 = maskWorldPos + rotation * new Vector3(rectLength * .5f, 0, 0);
        var rectpos1 = maskWorldPos + rotation * new Vector3(-rectLength * .5f, capsuleRadius, 0);
        var rectpos2 = maskWorldPos + rotation * new Vector3(-rectLength * .5f, -capsuleRadius, 0);
        var rectpos3 = maskWorldPos + rotation * new Vector3(rectLength * .5f, capsuleRadius, 0);
        var rectpos4 = maskWorldPos + rotation * new Vector3(rectLength * .5f, -capsuleRadius, 0);
        Gizmos.DrawLine(rectpos1, rectpos3);
        Gizmos.DrawLine(rectpos2, rectpos4);
        Gizmos.DrawWireSphere(circlePos1, capsuleRadius);
        Gizmos.DrawWireSphere(circlePos2, capsuleRadius);

        maskWorldPos = transform.position + new Vector3(maskPosition2.x, maskPosition2.y, 0f);
        // For the second spot, only the round area is drawn.
        Gizmos.DrawWireSphere(maskWorldPos, roundRadius2 * clickableScale2);
    }

}
