/*
 * Rotates the object while playing, either spinning steadily at spinSpeed or swinging its Euler
 * angles between animMin and animMax. Awake stores the starting rotation, and OnEnable restores it
 * and restarts startTime.
 */
using UnityEngine;

namespace Tether
{
public class AnimAutoSpin : AnimAutoBase
{
	public bool spinActive = true;
	public bool animReflected = true;
	public Anim.Modes animMode = Anim.Modes.Linear;
	public float animPeriod = 1;
	public float animPeriodOffset;

	public Vector3 animMin = Vector3.zero;
	public Vector3 animMax = Vector3.one * 180f;
	public Vector3 spinSpeed = Vector3.zero;

	Vector3 startAngles;

	void Awake ()
	{
		mTransform = transform;
		startAngles = mTransform.localEulerAngles;
	}

	void OnEnable ()
	{
		startTime = TimeModel.Instance.timeSinceLoad (timeChannel);
		mTransform.localEulerAngles = startAngles;
	}

	// Update is called once per frame
	void Update ()
	{
		if (!playing) { return; }

		if (spinActive && spinSpeed.sqrMagnitude > Mathf.Epsilon)
		{
			// The clock still advances, without reflection, during a steady spin.
			updateTime (animPeriod, false);
			mTransform.localEulerAngles += spinSpeed * controlSpeed * TimeModel.Instance.deltaTime (timeChannel);
		}
		else
		{
			// This branch runs when spinActive is off or spinSpeed is zero.
			updateTime (animPeriod, animReflected);
			mTransform.localEulerAngles = updateVector (animPeriod, animMode, animReflected, animMin, animMax, animPeriodOffset);
		}
	}
}
}
