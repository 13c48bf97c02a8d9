/*
 * Shows images one at a time in turn, each for imageCyclePeriod scaled by controlSpeed. Each image
 * grows in over scaleInTime at the start of its slot and shrinks over the same time at the end.
 * Start hides all of them, and Update picks the current slot from getTimeDelta, switching
 * activation only when the image changes.
 */
using UnityEngine;

namespace Tether
{
public class AnimAutoImageCycle : AnimAutoBase
{
	public GameObject[] images;

	public float imageCyclePeriod = 1.6f;
	public float scaleInTime = 0.3f;
	public Anim.Modes animMode = Anim.Modes.EaseInOut;

	GameObject activeImage;

	// Use this for initialization
	void Start ()
	{
		activeImage = null;
		foreach (var image in images)
		{
			image.Deactivate();
		}
	}

	// Update is called once per frame
	void Update ()
	{
		float period = controlSpeed * imageCyclePeriod;
		float timeGlobal = controlSpeed * getTimeDelta ();
		float loopTime = timeGlobal % period;
		int loop = Mathf.FloorToInt (timeGlobal / period);
		// E.g. period 1.6 and 5.0 elapsed give loop 3; with 2 images that shows images[1].
		int index = loop % images.Length;

		var newImage = images [index];
		if (newImage != activeImage)
		{
			if (activeImage != null)
			{
				activeImage.Deactivate ();
			}

			activeImage = newImage;
			activeImage.Activate ();
		}

		// Between the two scaling zones the image stays at full scale 1.
		float imageScale = 1;
		float scalePeriod = controlSpeed * scaleInTime;

		if (loopTime < scalePeriod)
		{
			imageScale = Anim.getPct (loopTime, scalePeriod, animMode);
		}
		else if (loopTime > period - scalePeriod)
		{
			imageScale = Anim.getPct (period - loopTime, scalePeriod, animMode);
		}

		activeImage.transform.localScale = Vector3.one * imageScale;
	}
}
}
