/*
 * Activates one entry of toggleObjects and deactivates the rest, choosing the entry from an
 * animated clock. Update advances a ping-pong or running time on timeChannel, adds the offset,
 * maps it through Anim.getPct and turns the percentage into an index. Objects are toggled only
 * when that index changes. The clock restarts on Awake and on each OnEnable.
 */
using Tether;
using UnityEngine;

public class AutoAnimObjectSwitcher : MonoBehaviour
{
	public GameObject[] toggleObjects;
	public TimeModel.Channel timeChannel = TimeModel.Channel.Level;

	public bool animReflected = true;
	public Anim.Modes animMode = Anim.Modes.Linear;
	public float animPeriod = 1;
	public float animPeriodOffset;
	public AnimationCurve animCurve;

	/// <summary>
	/// -1 matches no index, so the first Update always applies the active and inactive states.
	/// </summary>
	int activeObject = -1;

	bool animReverse;
	float localTime;

	void Awake ()
	{
		resetTime ();
	}

	void OnEnable ()
	{
		resetTime ();
	}

	void resetTime ()
	{
		localTime = 0;
		animReverse = false;
	}

	// Update is called once per frame
	void Update ()
	{
		// This clock has no stop: the backward leg always bounces forward at 0.
		if (animReverse)
		{
			localTime -= TimeModel.Instance.deltaTime (timeChannel);
			if (localTime <= 0)
			{
				localTime = -localTime;
				animReverse = false;
			}
		}
		else
		{
			localTime += TimeModel.Instance.deltaTime (timeChannel);
			if (localTime >= animPeriod)
			{
				if (animReflected)
				{
					localTime = animPeriod - (localTime - animPeriod);
					animReverse = true;
				}
			}
		}

		float lerpTime = getOffsetTime ();
		var pct = Anim.getPct (lerpTime, animPeriod, animMode, animCurve);
		// The percentage times the count picks a slot: with 3 objects, pct 0.5 gives 1, and pct 1
		// gives 3 % 3 = 0.
		int objectIndex = Mathf.FloorToInt (pct * toggleObjects.Length) % toggleObjects.Length;

		if (activeObject != objectIndex)
		{
			activeObject = objectIndex;

			for (int i = 0; i < toggleObjects.Length; i++)
			{
				if (objectIndex == i)
				{
					if (toggleObjects[i] != null)
					{
						toggleObjects[i].Activate();
					}
				}
				else
				{
					if (toggleObjects[i] != null)
					{
						toggleObjects[i].Deactivate();
					}
				}
			}
		}
	}

	float getOffsetTime ()
	{
		float result = localTime;

		float offsetTime = animPeriod * animPeriodOffset;

		if (animReverse)
		{
			result -= offsetTime;

			if (result <= 0)
			{
				result = -result;
			}
		}
		else
		{
			result += offsetTime;

			if (result >= animPeriod)
			{
				if (animReflected)
				{
					result = animPeriod - (result - animPeriod);
				}
				else
				{
					result = result % animPeriod;
				}
			}
		}

		return result;
	}
}
