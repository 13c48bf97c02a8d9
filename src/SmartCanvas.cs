/*
 * Fits this canvas object's RectTransform to the screen once, at Start. Screens of one exact pixel
 * size, in either orientation, get inset offsets for the current orientation from static copies of
 * the inspector overrides. Other screens with width at least 0.75 of height get the tablet
 * anchors, and the rest get zero offsets. Static helpers give the screen size, aspect and
 * orientation.
 */
using UnityEngine;
using UnityEngine.UI;


public class SmartCanvas : MonoBehaviour
{
    //class members
    public static SmartCanvas Instance;

    //child node overrides
    public Vector2 overrideLandscapeSafeMin = new Vector2(30, 10);
    public Vector2 overrideLandscapeSafeMax = new Vector2(5, 5);
    public Vector2 overridePortraitSafeMin = new Vector2(0, 35);
    public Vector2 overridePortraitSafeMax = new Vector2(0, -50);

    //tablet defaults
    public Vector2 tabletAnchorsMin = new Vector2(0, 0);
    public Vector2 tabletAnchorsMax = new Vector2(1, 1);

    //private members
    private RectTransform mTransform;

    //static
    static Vector2 sLandscapeSafeOffsetMin = new Vector2(30, 10);
    /// <summary>
    /// Static copies read by adjustCanvas; Awake overwrites them from the inspector, so the last
    /// instance to wake sets them for all.
    /// </summary>
    static Vector2 sLandscapeSafeOffsetMax = new Vector2(5, 5);
    static Vector2 sPortraitSafeOffsetMin = new Vector2(0, 35);
    static Vector2 sPortraitSafeOffsetMax = new Vector2(0, -50);

    #region Screen Dimensions and Aspect

	public static float height
	{
		get
		{
			return Screen.height;
		}
	}
	
	public static float width
	{
		get
		{
			return Screen.width;
		}
	}

    public static Vector2 resolution
    {
        get
        {
            return new Vector2(Screen.width, Screen.height);
        }
    }

	public static float aspect
	{
		get
		{
			// The properties turn the integer sizes into floats, so this is a true ratio, e.g.
			// 1920/1080 ≈ 1.778.
			return width/height;
		}
	}

    public static bool isLandscape
    {
        get
        {
            return Screen.width > Screen.height;
        }
    }

    #endregion

    void Awake()
    {
        Instance = this;
        mTransform = (RectTransform)transform;

        //init static
        sLandscapeSafeOffsetMin = overrideLandscapeSafeMin;
        sLandscapeSafeOffsetMax = overrideLandscapeSafeMax;
        sPortraitSafeOffsetMin = overridePortraitSafeMin;
        sPortraitSafeOffsetMax = overridePortraitSafeMax;
    }

    void OnDestroy()
    {
        // Clears the reference only while it still points here, so a newer instance that replaced
        // it keeps it.
        if (Instance == this)
            Instance = null;
    }

    // Use this for initialization
    void Start()
    {
        adjustCanvas();
    }

    void adjustCanvas()
    {
        // The useSafeArea check comes first, so a matching screen gets the offsets even if it
        // would also pass the tablet test. The tablet branch sets only anchors and leaves the
        // transform's offsets as they are.
        if (useSafeArea())
        {
            if (isLandscape)
            {
                mTransform.offsetMin = sLandscapeSafeOffsetMin;
                mTransform.offsetMax = sLandscapeSafeOffsetMax;
            }
            else
            {
                mTransform.offsetMin = sPortraitSafeOffsetMin;
                mTransform.offsetMax = sPortraitSafeOffsetMax;
            }
        }
        else if (isTablet())
        {
            mTransform.anchorMin = tabletAnchorsMin;
            mTransform.anchorMax = tabletAnchorsMax;
        }
        else
        {
            mTransform.offsetMin = Vector2.zero;
            mTransform.offsetMax = Vector2.zero;
        }
    }


    void limitScreenResolution()
    {
        //trying for single biggest dimension
        float maxDim = 1080;
        float w = Screen.width;
        float h = Screen.height;

        if (h <= maxDim)
        {
            return;
        }

        float aspect = w / h;
        int pixH = Mathf.RoundToInt(maxDim);
        int pixW = Mathf.RoundToInt(pixH * aspect);

        Screen.SetResolution(pixW, pixH, true);
    }


    public static bool useSafeArea()
    {
        // Safe area only applies at an exact pixel size, in either orientation.
        if ((Screen.width == 1125 && Screen.height == 2436) || (Screen.width == 2436 && Screen.height == 1125))
        {
            return true;
        }
        return false;
    }

    public static bool isTablet()
    {
        // 768x1024 gives 0.75 and counts; 1080x1920 gives 0.5625 and does not; any landscape
        // screen is above 1 and always counts.
        float a = (float)Screen.width/(float)Screen.height;
        if (a >= 0.75f - Mathf.Epsilon)
        {
            return true;
        }
        return false;
    }
}
