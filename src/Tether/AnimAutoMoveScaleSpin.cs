/*
 * Animates local position, scale and rotation of one transform together, each through the base
 * class's updateVector with its own period, mode, reflection, offset and range. Awake records the
 * starting rotation, and OnEnable restores it and restarts startTime, so each enable begins fresh.
 * Each channel can be switched off with its Active flag.
 */
using UnityEngine;

namespace Tether
{
public class AnimAutoMoveScaleSpin : AnimAutoBase
{
	public bool moveActive = true;
	public bool moveReflected = true;
	public Anim.Modes moveMode = Anim.Modes.Linear;
	public float movePeriod = 1;
	public float movePeriodOffset;

	public Vector3 moveMin = Vector3.zero;
	public Vector3 moveMax = Vector3.one;

	public bool scaleActive = true;
	public bool scaleReflected = true;
	public Anim.Modes scaleMode = Anim.Modes.Linear;
	public float scalePeriod = 1;
	public float scalePeriodOffset;

	public Vector3 scaleMin = Vector3.zero;
	public Vector3 scaleMax = Vector3.one;

	public bool spinActive = true;
	public bool spinReflected = true;
	public Anim.Modes spinMode = Anim.Modes.Linear;
	public float spinPeriod = 1;
	public float spinPeriodOffset;

	public Vector3 spinMin = Vector3.zero;
	public Vector3 spinMax = Vector3.one * 180f;
	public Vector3 spinSpeed = Vector3.zero;

	Vector3 startAngles;

	void Awake ()
	{
		// Cached here because OnEnable runs right after Awake and uses mTransform.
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
		if (moveActive)
		{
			mTransform.localPosition = updateVector (movePeriod, moveMode, moveReflected, moveMin, moveMax, movePeriodOffset);
		}

		if (scaleActive)
		{
			mTransform.localScale = updateVector (scalePeriod, scaleMode, scaleReflected, scaleMin, scaleMax, scalePeriodOffset);
		}

		if (spinActive)
		{
			// A non-zero spinSpeed switches rotation from swinging between spinMin and spinMax to
			// a steady spin. E.g. (0, 0, 90) adds 90 degrees per unit of channel time at
			// controlSpeed 1.
			if (spinSpeed.sqrMagnitude > Mathf.Epsilon)
			{
				mTransform.localEulerAngles += spinSpeed * controlSpeed * TimeModel.Instance.deltaTime (timeChannel);
			}
			else
			{
				mTransform.localEulerAngles = updateVector (spinPeriod, spinMode, spinReflected, spinMin, spinMax, spinPeriodOffset);
			}
		}
	}
}
}
