using UnityEngine;
using UnityEngine.EventSystems;

public interface ITapGameController
{
    bool isTapInputActive();
    bool tapStart(GameObject target, Vector3 position, Vector2 position2D);
    bool tapStart(Vector2 position2D);
    bool allowInputResume();
}

public class TapInputController : InputControllerBase
{
    public bool tapAnywhere = true;   //opposite is tap something to move that object off screen
    public float raycastSize = 0.1f;
    public float raycastDistLimit = 100;

    private GameObject focusObject;
    private ITapGameController gameDelegate;

    private bool tapActive;
    private bool tapDisabled;
    private Vector3 tapPos2D;
    private Vector3 tapStartPos2D;
    private Vector3 tapPos;
    private Vector3 tapStartPos;
    private int tapCount;

    public void setDelegate(ITapGameController del)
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

    void updateInput()
    {
        int touchCount;
        bool isTouch = true;  //not mouse
#if !UNITY_EDITOR
        touchCount = Input.touchCount;
#else
        touchCount = Input.touchCount;
		if (touchCount == 0)
		{
			if (Input.GetMouseButton(0)) //left click
			{
				touchCount = 1;
				isTouch = false;
			}
		}
#endif
        if (gameDelegate.isTapInputActive())
        {
            if (tapDisabled)
            {
                if (touchCount == 0)
                {
                    tapDisabled = false;
                }
            }
            else if (tapCount < touchCount)
            {
                if (isTouch)
                {
                    startTap(Input.GetTouch(Input.touchCount - 1).position);
                }
                else
                {
                    startTap(Input.mousePosition);
                }
            }
            else if (touchCount == 0)
            {
                releaseTap(false);
            }
        }
        else    //input not active right now
        {
            if (touchCount > 0)
            {
                tapDisabled = !gameDelegate.allowInputResume();
            }
            else if (tapDisabled)
            {
                tapDisabled = false;
            }
            releaseTap();
        }

        tapCount = touchCount;
    }

    void startTap(Vector2 inputPos)
    {
        //see if user tapped was tappable
        if (checkGameObjectPointer(inputPos))
        {
            tapActive = false;
            focusObject = null;
            tapDisabled = true;
            return;
        }

        tapActive = true;

        if (tapAnywhere)
        {
            if (!gameDelegate.tapStart(inputPos))
            {
                tapActive = false;
                tapDisabled = true;
            }
        }
        else
        {
            Vector3 worldPos = convertToWorld(inputPos);
            int layerMask = Tether.LayerModel.All;

            Collider2D hit = Physics2D.OverlapCircle(worldPos, raycastSize, layerMask);    //hit something!

            if (hit != null)
            {
                focusObject = hit.gameObject;
                tapActive = true;

                tapStartPos2D = inputPos;
                tapPos2D = tapStartPos2D;
                tapStartPos = convertToWorld(inputPos);
                tapPos = tapStartPos;

                //notify game that we had a successful tag
                if (gameDelegate.tapStart(focusObject, tapPos, tapPos2D))
                {
                    DeviceMonitor.highFPS();
                }
                else
                {
                    tapActive = false;
                    focusObject = null;
                    tapDisabled = true;
                }
            }
            else
            {
                tapActive = false;
                focusObject = null;
                tapDisabled = true;
            }
        }
    }

    void releaseTap(bool forced = false)
    {
        if (tapActive)
        {
            tapActive = false;
        }
    }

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

}
