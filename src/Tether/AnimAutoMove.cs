/*
 * Moves the object's local position between animMin and animMax while playing, using the base
 * class's clock and vector interpolation with animPeriod, animMode, animReflected and
 * animPeriodOffset.
 */
using UnityEngine;

namespace Tether
{
public class AnimAutoMove : AnimAutoBase
{
	public bool moveActive = true;
	public bool animReflected = true;
	public Anim.Modes animMode = Anim.Modes.Linear;
	public float animPeriod = 1;
	public float animPeriodOffset;

	public Vector3 animMin = Vector3.zero;
	public Vector3 animMax = Vector3.one;

	// Update is called once per frame
	void Update ()
	{
		if (!playing) { return; }

		// The clock advances before the position is sampled, so each frame uses the new time.
		updateTime (animPeriod, animReflected);
		mTransform.localPosition = updateVector (animPeriod, animMode, animReflected, animMin, animMax, animPeriodOffset);
	}
}
}
