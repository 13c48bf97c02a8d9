/*
 * Static switches for screen orientation: AllowAutoRotate lets the device turn to all four
 * orientations, and ForcePortrait limits it to portrait. The auto-rotate flags are set before
 * Screen.orientation, since AutoRotation follows only the orientations that are enabled.
 */
using UnityEngine;


namespace Tether
{
	public class OrientationController : MonoBehaviour
	{
		//class members
		public static OrientationController Instance;


		public static void AllowAutoRotate()
		{
			Screen.autorotateToLandscapeLeft = true;
			Screen.autorotateToLandscapeRight = true;
			Screen.autorotateToPortraitUpsideDown = true;
			Screen.autorotateToPortrait = true;
			Screen.orientation = ScreenOrientation.AutoRotation;
		}

		public static void ForcePortrait(bool allowUpsideDown = false)
		{
			Screen.autorotateToLandscapeLeft = false;
			Screen.autorotateToLandscapeRight = false;
			Screen.autorotateToPortrait = true;
			Screen.autorotateToPortraitUpsideDown = (allowUpsideDown) ? true : false;
			// With upside-down allowed, auto-rotation stays on between the two portrait
			// orientations; otherwise the screen is fixed to upright portrait.
			if(allowUpsideDown)
			{
				Screen.orientation = ScreenOrientation.AutoRotation;
			}
			else
			{
				Screen.orientation = ScreenOrientation.Portrait;
			}
		}

	}
}
