/*
 * Turns one pointer (the first touch, else the left mouse button) into drag start, move and stop
 * calls on a game delegate. On each Update and FixedUpdate, updateInput asks the delegate whether
 * dragging is allowed, then steps a small state machine over dragActive and dragDisabled.
 * startDrag checks for UI first, then looks for a 2D collider under the pointer and asks the
 * delegate to accept the drag. updateDrag passes on moves, and stopDrag reports the release. Any
 * refusal sets dragDisabled, which holds until every touch and the mouse button are released, so
 * one press never yields a second drag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Callbacks the drag controller drives; a false return from startDrag or updateDrag cancels the
/// drag and blocks input until the pointer is released.
/// </summary>
public interface IDragDropGameController
{
    bool isDragInputActive();
    bool startDrag(GameObject target, Vector3 position, Vector2 position2D);
    bool updateDrag(GameObject target, Vector3 position, Vector2 position2D);
    void stopDrag(GameObject target, Vector3 position, Vector2 position2D);
    bool allowInputResume();
}

public class DragDropInputController : InputControllerBase
{
    private GameObject focusObject;
    private IDragDropGameController gameDelegate;
    /// <summary>
    /// When set, a press that hits no collider starts no drag; when clear, the drag starts with a
    /// null target.
    /// </summary>
    public bool focusObjectRequired;
    public float raycastSize = 0.1f;
    public float raycastDistLimit = 100;
    public float dragTimeForTap = 0.2f;


    private bool dragActive;
    private bool dragDisabled;
    private Vector3 dragPos2D;
    private Vector3 dragStartPos2D;
    private Vector3 dragPos;
    private Vector3 dragStartPos;


    public void setDelegate(IDragDropGameController del)
    {
        gameDelegate = del;
    }

    // Use this for initialization
    void Start()
    {
        init();
    }

    // Update is called once per frame
    void Update()
    {
        if (gameDelegate != null)
        {
            updateInput();
        }
    }

    void FixedUpdate()
    {
        if (gameDelegate != null)
        {
            updateInput();
        }
    }

    /// <summary>
    /// Runs from both Update and FixedUpdate, so it can run more than once per rendered frame;
    /// startDrag is reached only while dragActive is false, so a held press keeps updating rather
    /// than restarting.
    /// </summary>
    void updateInput()
    {
        if (gameDelegate.isDragInputActive())
        {
            if (!dragDisabled)
            {
                if (dragActive)
                {
                    DeviceMonitor.highFPS();
                    if (Input.touchCount > 0)
                    {
                        updateDrag(Input.GetTouch(0).position);
                    }
                    else if (Input.GetMouseButton(0))
                    {
                        updateDrag(Input.mousePosition);
                    }
                    else
                    {
                        stopDrag();
                    }
                }
                else
                {
                    if (Input.touchCount > 0)
                    {
                        Vector2 newPos = Input.GetTouch(0).position;
                        startDrag(newPos);
                    }
                    else if (Input.GetMouseButton(0))
                    {
                        startDrag(Input.mousePosition);
                    }
                }
            }
            else
            {
                // A refused press stays ignored until all touches and the mouse button are up, so
                // it cannot turn into a drag partway through.
                if (Input.touchCount <= 0 && !Input.GetMouseButton(0))
                {
                    dragDisabled = false;
                }
            }

        }
        else    //input not active right now
        {
            // While the delegate blocks dragging, a held pointer stays disabled unless
            // allowInputResume lets it pick up again later. Any running drag is ended on every
            // such pass.
            if (Input.touchCount > 0 || Input.GetMouseButton(0))
            {
                dragDisabled = !gameDelegate.allowInputResume();
            }
            else if (dragDisabled)
            {
                dragDisabled = false;
            }
            stopDrag();
        }
    }

    void startDrag(Vector2 inputPos)
    {
        //see if user tapped was tappable
        if(checkGameObjectPointer(inputPos))
        {
            // A press over UI is left to the UI and blocks dragging until release.
            dragActive = false;
            focusObject = null;
            dragDisabled = true;
            return;
        }
        if (!dragActive)
        {
            // The lookup point is projected with the current focusObject, which stopDrag leaves
            // null, so it lands on the plane through this controller. dragStartPos is projected
            // again below, once the hit object is known, onto that object's plane.
            Vector3 worldPos = convertToWorld(inputPos);
            int layerMask = Tether.LayerModel.All;
            // A circle of radius raycastSize is tested, so a press near a collider, not only on
            // it, still picks it up.
            Collider2D hit = Physics2D.OverlapCircle(worldPos, raycastSize, layerMask);    //hit something!

            if (hit != null)
            {
                dragActive = true;
                focusObject = hit.gameObject;
            }
            else if (!focusObjectRequired)
            {
                dragActive = true;
                focusObject = null;
            }
            else
            {
                // Nothing hit and a target is required: the else below then disables input until
                // release.
                dragActive = false;
            }

            dragStartPos2D = inputPos;
            dragPos2D = dragStartPos2D;
            dragStartPos = convertToWorld(inputPos);
            dragPos = dragStartPos;

            //notify game that we had a successful tag
            if(dragActive && gameDelegate.startDrag(focusObject, dragPos, dragPos2D))
            {
                DeviceMonitor.highFPS();
            }
            else
            {
                dragActive = false;
                focusObject = null;
                dragDisabled = true;
            }
        }
    }

    /// <summary>
    /// focusObject is cleared before the callback, and the delegate receives the old target with
    /// the last positions stored by updateDrag.
    /// </summary>
    void stopDrag(bool forced = false)
    {
        if (dragActive)
        {
            dragActive = false;
            GameObject _oldFocus = focusObject;
            focusObject = null;
            gameDelegate.stopDrag(_oldFocus, dragPos, dragPos2D);
        }
    }

    /// <summary>
    /// Casts the screen ray onto a plane with normal Vector3.back at the z of the focus object, or
    /// of this controller when there is none. Example: with the camera at z -10 looking along +z
    /// and the object at z 0, the ray meets the plane at distance 10, and the point has z 0.
    /// </summary>
    Vector3 convertToWorld(Vector2 inputPos)
    {
        Vector3 _target = Vector3.zero;

        Ray inputRay = mainCam.ScreenPointToRay(inputPos);

        Plane targetPlane;

        if (focusObject != null)
        {
            targetPlane = new Plane(Vector3.back, focusObject.transform.position);
        }
        else
        {
            targetPlane = new Plane(Vector3.back, transform.position);
        }

        float rayDist = 0f;
        // Raycast fails when the ray is parallel to the plane or the plane lies behind the camera;
        // the fallback takes the point at this controller's distance from the camera along the
        // ray.
        if (targetPlane.Raycast(inputRay, out rayDist))
        {
            _target = inputRay.GetPoint(rayDist);
        }
        else
        {
            //it didnt actually hit the plane, so just use this object far z plane
            _target = inputRay.GetPoint((transform.position - mainCam.transform.position).magnitude);
        }

        return _target;
    }

    void updateDrag(Vector2 inputPos)
    {
        Vector3 newWorldPos = convertToWorld(inputPos);

        Vector3 delta = newWorldPos - dragPos;
        dragPos = newWorldPos;
        dragPos2D = inputPos;
                
        // Positions are always stored, but the delegate is only told about real movement. A
        // refusal drops the drag without a stopDrag callback and disables input until release.
        if (delta.sqrMagnitude > Mathf.Epsilon && !gameDelegate.updateDrag(focusObject, dragPos, dragPos2D))
        {
            dragActive = false;
            focusObject = null;
            dragDisabled = true;
        }
    }
}
