/*
 * Adds alpha shading to the scale animation it extends. After the inherited scale update it
 * computes the same cycle percentage and fades its renderers from initialAlpha to midpointAlpha
 * and on to finalAlpha. init collects the ColorObstacle children and the SpriteRenderers that are
 * not on those objects, so each object has its alpha set by one route: setAlpha for obstacles and
 * the sprite color for the rest.
 */
using System;
using System.Linq;
using Tether;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

public class ObstacleAnimFlip : ObstacleAnimScale
{
	#region Members

	SpriteRenderer[] spriteChildren;
    ColorObstacle[] obstacleChildren;
    
	[Header("Flip Shading")]
	public float initialAlpha = .9f;
	public float midpointAlpha = .2f;
	public float finalAlpha = .4f;
	public float midpoint = .5f;
	
    private static Func<ColorObstacle, Transform> toTransform = co => co.transform;

    protected override void init()
	{
        base.init();


        obstacleChildren = GetComponentsInChildren<ColorObstacle>();
        // The Select is lazy, so each Contains check below walks obstacleChildren again.
        var obstacleTransforms = obstacleChildren.Select(toTransform);
        spriteChildren = GetComponentsInChildren<SpriteRenderer>()
            .Where(sr => !obstacleTransforms.Contains(sr.transform))
            .ToArray();
	}
	
	/// <summary>
	/// ObstacleAnimScale's FixedUpdate calls performManualUpdate, so this override also runs on
	/// automatic updates.
	/// </summary>
	public override void performManualUpdate()
	{
        performUpdate();
		
		float localPeriod = this.curLocalTime + this.cycleTimeOffset;
		float cycleTime = looping ? Mathf.Abs(localPeriod % 1f) : Mathf.Clamp(localPeriod, 0f, 1f - .0001f);
		float pct;

		if (animReflected)
		{
			int halfEvens = Mathf.FloorToInt(localPeriod / 1f);
			bool isOddAnim = (halfEvens & 1) == 1;
			pct = isOddAnim ? Anim.getPct((1f - cycleTime), 1f, animMode, animationCurve) : Anim.getPct(cycleTime, 1f, animMode, animationCurve);
		}
		else
		{
			pct = Anim.getPct(cycleTime, 1f, animMode, animationCurve);
		}

		// [initial, midpoint] -> [initial, midpoint] by [midpoint, midpoint]
		// [midpoint, final] -> [midpoint, final] by [0, 1-midpoint]
		float timeRemaining = midpoint;
		float timeElapsed = pct;
		float a1 = initialAlpha;
		float a2 = midpointAlpha;
		if (pct > midpoint)
		{
			timeRemaining = 1f - midpoint;
			timeElapsed = pct - midpoint;
			a1 = midpointAlpha;
			a2 = finalAlpha;
		}
		
		// e.g. midpoint 0.5 and pct 0.75 give t = 0.25 / 0.5 = 0.5 between midpointAlpha 0.2 and
		// finalAlpha 0.4, which is 0.3.
		float newAlpha = Mathf.Lerp(a1, a2, timeElapsed / timeRemaining);

		if( spriteChildren != null )
		foreach (SpriteRenderer sr in spriteChildren) 
        {
            if (sr != null) 
            { 
                sr.color = Colors.alpha(sr.color, newAlpha);
            }
        }
        if (obstacleChildren != null)
        foreach (var co in obstacleChildren)
        {
            if (co != null)
            {
                co.setAlpha(newAlpha);
            }
        }
    }
    #endregion
}
