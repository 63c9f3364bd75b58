/*
 * Drives a 2D camera: the H and J keys and a two-finger pinch change the orthographic size, and a
 * mouse or single-touch drag pans the camera. The size is kept between limits worked out in Start,
 * and the view is kept inside the rectangle from leftdownPos to rightabovePos. Two child objects
 * sit at the screen's bottom-left and top-right corners in world space. Panning carries them along
 * with the camera, and UpdateTwoObjectDetectLimit re-places them after each zoom and pushes the
 * camera back inside the rectangle. LateUpdate clamps the size again after all input, and the
 * static Instance holds one controller.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Inspector toggles for pinch zoom and drag panning, which Start copies into defaultZoom and
    /// defaultMove. The H and J keys zoom whatever turnOnZoom says.
    /// </summary>
    public bool turnOnZoom = false, turnOnMove = false;

    public float speedCamera = 10;
    /// <summary>
    /// World-space rectangle that the view's corners must stay inside. An axis whose span is 0.1 or
    /// less is locked for panning in Start.
    /// </summary>
    public Vector2 leftdownPos = new Vector2(-12.5f, -8.13f);
    public Vector2 rightabovePos = new Vector2(12.5f, 7f);
    public float perspectiveZoomSpeed = 0.5f;
    public float orthoZoomSpeed = 0.5f;
    /// <summary>
    /// Visible widths in world units that Start turns into the lower and upper orthographic size
    /// limits.
    /// </summary>
    public float sizeRoomLimitMin = 13f;
    public float sizeRoomLimitMax = 25f;

    [HideInInspector]
    public bool defaultZoom = false, defaultMove = false;

    private int roomLayer = 10;

    private Camera _camera;
    //touch zoom
    private Vector3 startPos;
    /// <summary>
    /// Children of the camera placed at the screen corners in world space, used as the view's
    /// current edges.
    /// </summary>
    private GameObject screenLeftdownPos, screenRightabovePos;

    /// <summary>
    /// Set only when a mouse press's 2D raycast hits a collider, and cleared on release.
    /// </summary>
    private bool startMove = false;
    private float orthographicSizeLimitMin = 5;
    private float orthographicSizeLimitMax = 10;
    private Vector2 originLeft = new Vector2(-9.5f, -5.3f);
    private Vector2 originRight = new Vector2(9.5f, 5.3f);
    private Vector3 originalCameraPos;
    /// <summary>
    /// Set by any zoom so that the next dragged frame re-anchors startPos at the pointer instead of
    /// jumping.
    /// </summary>
    private bool touchesZoom;
    private bool lockMoveX;
    private bool lockMoveY;
    private static CameraController _instance;
    private bool bSkipDestroy;

    public static CameraController Instance
    {
        get { return _instance; }
    }

    // Awake is called when the script instance is being loaded.
    private void Awake()
    {
        // A second controller destroys itself, and bSkipDestroy stops its OnDestroy from clearing
        // the surviving _instance.
        if (null != _instance && _instance != this)
        {
            bSkipDestroy = true;
            Destroy(gameObject);
            return;
        }
        _instance = this;

        _camera = GetComponent<Camera>();
    }
    // Use this for initialization
    void Start()
    {
        // World-space width and height of the view: the top-right corner minus the bottom-left
        // corner.
        Vector2 cameraSize = _camera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0)) - _camera.ScreenToWorldPoint(Vector3.zero);
        float mapWidth = originRight.x-originLeft.x;
        float mapHeight = originRight.y-originLeft.y;
        // Visible width is proportional to size, so these sizes make the view sizeRoomLimitMin and
        // sizeRoomLimitMax units wide. For example, size 5 with a 17.78-unit-wide view gives 5 *
        // 13 / 17.78 = 3.66 and 5 * 25 / 17.78 = 7.03.
        orthographicSizeLimitMin = _camera.orthographicSize * sizeRoomLimitMin / cameraSize.x;
        orthographicSizeLimitMax = _camera.orthographicSize * sizeRoomLimitMax / cameraSize.x;

        screenLeftdownPos = new GameObject("leftdown");
        screenLeftdownPos.transform.parent = transform;
        screenLeftdownPos.transform.position = _camera.ScreenToWorldPoint(Vector3.zero);
        screenRightabovePos = new GameObject("rightabove");
        screenRightabovePos.transform.parent = transform;
        screenRightabovePos.transform.position = _camera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));
        // With the defaults the spans are 25 and 15.13 units, so neither axis is locked.
        lockMoveX = (rightabovePos.x - leftdownPos.x > 0.1f)? false:true;
        lockMoveY = (rightabovePos.y - leftdownPos.y > 0.1f)? false:true;

        // A view narrower than the map is widened to the map's width, so size 5 at width 17.78
        // becomes 5 * 19 / 17.78 = 5.34. The upper limit then becomes that size times mapHeight,
        // divided by the view height measured before the change.
        if (cameraSize.x < mapWidth)
        {
            _camera.orthographicSize = _camera.orthographicSize * mapWidth / cameraSize.x;
            orthographicSizeLimitMax = _camera.orthographicSize * mapHeight / cameraSize.y;
            // Re-places the corner objects for the new size and pulls the camera back inside the
            // bounds.
            UpdateTwoObjectDetectLimit(1);
        }
        // Home position that a strong outward pinch eases the camera back toward.
        originalCameraPos = transform.position;
        defaultMove = turnOnMove;
        defaultZoom = turnOnZoom;
        _ = ServiceCenter.Instance.playerData.currentRoom;
    }

    // Update is called once per frame
    void Update()
    {
        // H raises the size (zooms out) and J lowers it. At orthoZoomSpeed 0.5 one frame's step is
        // 0.2 * 0.5 = 0.1 units.
        if (Input.GetKey(KeyCode.H) || Input.GetKey(KeyCode.J))
        {
            float fZoomStep = 0;

            if(Input.GetKey(KeyCode.H))
            {
                fZoomStep = 0.2f;
            }
            else
            {
                fZoomStep = -0.2f;
            }
            touchesZoom = true;

            float orthographicSizeCurrent = _camera.orthographicSize + fZoomStep * orthoZoomSpeed;
            // A step that would leave the limits returns from Update, so no touch or mouse input
            // is handled in that frame.
            if(orthographicSizeCurrent < orthographicSizeLimitMin || orthographicSizeCurrent > orthographicSizeLimitMax)
            {
                return;
            }
            _camera.orthographicSize = _camera.orthographicSize + fZoomStep * orthoZoomSpeed;

            UpdateTwoObjectDetectLimit(1);
        }
        //zoom 2 finger touch in
        if (Input.touchCount == 2)
        {
            // Two-finger frames never pan, because panning sits in the else branch below; with
            // zoom turned off they do nothing.
            if (turnOnZoom == true)
            {
                touchesZoom = true;
                // Store both touches.
                Touch touchZero = Input.GetTouch(0);
                Touch touchOne = Input.GetTouch(1);

                // Find the position in the previous frame of each touch.
                Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

                // Find the magnitude of the vector (the distance) between the touches in each frame.
                float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
                float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

                // Find the difference in the distances between each frame.
                float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

                // If the camera is orthographic...
                if (_camera.orthographic)
                {
                    // ... change the orthographic size based on the change in distance between the touches.
                    float orthographicSizeCurrent = _camera.orthographicSize + deltaMagnitudeDiff*orthoZoomSpeed;

                    // Keep the orthographic size within its limits.
                    if(orthographicSizeCurrent < orthographicSizeLimitMin && deltaMagnitudeDiff < 0)
                    {
                        deltaMagnitudeDiff = 0;
                    }
                    // A change is zeroed when it would take the size below the minimum while
                    // shrinking, or above the maximum while growing.
                    if(orthographicSizeCurrent > orthographicSizeLimitMax && deltaMagnitudeDiff > 0)
                    {
                        deltaMagnitudeDiff = 0;
                    }
                    // Fingers moving from 300 to 290 pixels apart give a diff of 10, so at
                    // orthoZoomSpeed 0.5 the size grows by 5 (zooming out). Spreading the fingers
                    // shrinks the size.
                    _camera.orthographicSize += deltaMagnitudeDiff * orthoZoomSpeed;
                    // Keeps the size positive; LateUpdate enforces the real limits again.
                    _camera.orthographicSize = Mathf.Max(_camera.orthographicSize, 0.1f);

                    // Passing the diff lets a strong outward pinch (a diff above 0.5) also ease
                    // the camera toward its home position.
                    UpdateTwoObjectDetectLimit(deltaMagnitudeDiff);
                }
                else
                {
                    // If the camera is perspective...
                    // ... change the field of view based on the change in distance between the touches.
                    _camera.fieldOfView += deltaMagnitudeDiff * perspectiveZoomSpeed;

                    _camera.fieldOfView = Mathf.Clamp(_camera.fieldOfView, 0.1f, 179.9f);
                }
            }

        }
        //mouse and single touch moving
        else if (turnOnMove == true)
        {
            // A drag starts only if the pointer is not over UI and a 2D raycast at the pointer
            // hits a collider. The hit point becomes the world-space anchor startPos.
            if (Input.GetMouseButtonDown(0))
            {
                if(IsPointerOverUIObject())
                {
                    return;
                }
                Ray ray = _camera.ScreenPointToRay(Input.mousePosition);
                RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction);

                if (hit)
                {
                    startMove = true;
                    startPos = hit.point;
                }
            }

            if (Input.GetMouseButton(0) && startMove == true)
            {
                // After any zoom, the anchor moves to the pointer's new hit point, so the changed
                // scale does not read as a large drag offset.
                if(touchesZoom)
                {
                    Ray ray = _camera.ScreenPointToRay(Input.mousePosition);
                    RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction);
                    if (hit)
                    {
                        startPos = hit.point;
                    }
                    touchesZoom = false;
                }
                Vector3 pos = _camera.WorldToScreenPoint(startPos);
                // The pointer's pixel offset from the anchor's screen position is negated and
                // scaled by 0.01 into world units. A pointer 50 pixels right of the anchor gives
                // moveStep.x = -0.5, which moves the camera left so the anchor slides toward the
                // pointer.
                float horizontal = -(Input.mousePosition - pos).x;
                float vertical = -(Input.mousePosition - pos).y;
                Vector3 moveStep = new Vector3(lockMoveX?0:horizontal, lockMoveY?0:vertical, 0) * 0.01f;

                // Each edge check trims a step that would push that view edge past its bound down
                // to the distance left. It also shifts startPos by the trimmed excess, so the same
                // offset is not applied again next frame. For example, a left edge at -12, a bound
                // of -12.5 and a step of -0.8 give a step of -0.5 and raise startPos.x by 0.3.
                if (screenLeftdownPos.transform.position.x + moveStep.x < leftdownPos.x && moveStep.x < 0f)
                {
                    startPos.x -= moveStep.x - (leftdownPos.x - screenLeftdownPos.transform.position.x);
                    moveStep.x = leftdownPos.x - screenLeftdownPos.transform.position.x;
                }
                if(screenRightabovePos.transform.position.x + moveStep.x > rightabovePos.x && moveStep.x > 0f)
                {
                    startPos.x -= moveStep.x - (rightabovePos.x - screenRightabovePos.transform.position.x);
                    moveStep.x = rightabovePos.x - screenRightabovePos.transform.position.x;
                }
                if (screenLeftdownPos.transform.position.y + moveStep.y < leftdownPos.y && moveStep.y < 0f)
                {
                    startPos.y -= moveStep.y - (leftdownPos.y - screenLeftdownPos.transform.position.y);
                    moveStep.y = leftdownPos.y - screenLeftdownPos.transform.position.y;
                }
                if(screenRightabovePos.transform.position.y + moveStep.y > rightabovePos.y && moveStep.y > 0f)
                {
                    startPos.y -= moveStep.y - (rightabovePos.y - screenRightabovePos.transform.position.y);
                    moveStep.y = rightabovePos.y - screenRightabovePos.transform.position.y;
                }
                // Vector3.Lerp clamps t to the range 0 to 1, so each frame moves a fraction of the
                // step and never goes past the trimmed step. At 60 fps with speedCamera 10, that
                // fraction is about 0.17.
                transform.position = Vector3.Lerp(transform.position, transform.position + moveStep, Time.deltaTime*speedCamera);
            }
            if(Input.GetMouseButtonUp(0))
            {
                startMove = false;
            }
        }


    }

    void LateUpdate()
    {
        // Runs after every Update and catches sizes that input left outside the limits, including
        // the pinch's 0.1 floor.
        if (_camera.orthographicSize < orthographicSizeLimitMin)
        {
            _camera.orthographicSize = orthographicSizeLimitMin;
        }
        if (_camera.orthographicSize > orthographicSizeLimitMax)
        {
            _camera.orthographicSize = orthographicSizeLimitMax;
        }
    }


    private void OnDestroy()
    {
        // Only the registered instance clears the static reference.
        if (bSkipDestroy)
        {
            return;
        }

        _instance = null;
    }

    void UpdateTwoObjectDetectLimit(float deltaMagnitudeDiff)
    {
        // Children do not follow a change of orthographic size, so the corner objects are
        // re-placed at the screen corners first.
        screenLeftdownPos.transform.position = _camera.ScreenToWorldPoint(Vector3.zero);
        screenRightabovePos.transform.position = _camera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));
        if(!lockMoveX)
        {
            // Moves the camera by the overshoot, and the corner objects move with it. When the
            // view is wider than the bounds, the right-edge check runs last, so the right edge
            // ends up aligned.
            if(screenLeftdownPos.transform.position.x < leftdownPos.x)
            {
                transform.position = new Vector3(leftdownPos.x - screenLeftdownPos.transform.position.x + transform.position.x, transform.position.y, transform.position.z);
            }
            if(screenRightabovePos.transform.position.x > rightabovePos.x)
            {
                transform.position = new Vector3(rightabovePos.x - screenRightabovePos.transform.position.x + transform.position.x, transform.position.y, transform.position.z);
            }
        }
        if(!lockMoveY)
        {
            if(screenLeftdownPos.transform.position.y < leftdownPos.y)
            {
                transform.position = new Vector3(transform.position.x, leftdownPos.y - screenLeftdownPos.transform.position.y + transform.position.y, transform.position.z);
            }
            if(screenRightabovePos.transform.position.y > rightabovePos.y)
            {
                transform.position = new Vector3(transform.position.x, rightabovePos.y - screenRightabovePos.transform.position.y + transform.position.y, transform.position.z);
            }
        }
        
        // A strong outward pinch eases the camera toward originalCameraPos by deltaTime / 10 of
        // the distance, which is about 0.2% per frame at 60 fps.
        if(deltaMagnitudeDiff > 0.5f)
        {
            transform.position = Vector3.Lerp(transform.position, originalCameraPos, Time.deltaTime / 10);
        }

    }

    private bool IsPointerOverUIObject()
    {
        // The ray cast appears to require only eventData.position.
        PointerEventData eventDataCurrentPosition = new PointerEventData(UnityEngine.EventSystems.EventSystem.current);
        eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		
        List<RaycastResult> results = new List<RaycastResult>();
        // A hit from any raycaster in EventSystem.current counts as the pointer being over UI.
        UnityEngine.EventSystems.EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        return results.Count > 0;
    }


}
