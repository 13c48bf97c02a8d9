/*
 * Base for the input controllers. init fills in the camera and the reusable pointer data and
 * result list, and checkGameObjectPointer reports whether a screen point is over UI.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class InputControllerBase : MonoBehaviour
{
    //class members
    public Camera mainCam;

    //private members
    private PointerEventData pointerEventData;
    private List<RaycastResult> raycastResults;

    /// <summary>
    /// Subclasses must call this before checkGameObjectPointer, which writes into pointerEventData;
    /// values already set are kept.
    /// </summary>
    protected virtual void init()
    {
        if (mainCam == null)
        {
            mainCam = Camera.main;
        }

        if (pointerEventData == null)
        {
            pointerEventData = new PointerEventData(EventSystem.current);
        }

        if (raycastResults == null)
        {
            raycastResults = new List<RaycastResult>();
        }
    }

    //updates graphic raycast for click
    protected bool checkGameObjectPointer(Vector2 checkPos)
    {
        // Asks the event system about the mouse pointer and the first touch's finger, then
        // raycasts all UI at checkPos; any hit counts.
        if (EventSystem.current.IsPointerOverGameObject()
            || (Input.touchCount > 0 && EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId)))
        {
            return true;
        }

        pointerEventData.position = checkPos;

        raycastResults.Clear();
        EventSystem.current.RaycastAll(pointerEventData, raycastResults);

        if (raycastResults.Count > 0)
        {
            return true;
        }

        return false;
    }
}
