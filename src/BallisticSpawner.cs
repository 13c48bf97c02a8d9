/*
 * Launches pooled projectiles on a timer from points around the edge of the view toward the top of
 * the screen, and treats a ball touching one as a collection. Update counts down on the Level time
 * channel, and fire() then takes an instance from the pool, points its CollectibleTriggers back
 * here, places it and sets its velocity, scale, optional helper child and delegate callback. Each
 * frame a SmoothDamp-lagged copy of the tracked camera position is compared with the real one to
 * get cameraMoveRate in 0..1, which blends the slow and fast speed ranges. triggerEntered records
 * which projectile was hit so the later consumeItem call can hide it and push back the next shot.
 * trackCamera must be called for the rate to rise above its default of 0.
 */
using UnityEngine;
using Tether;

public class BallisticSpawner : Collectible
{
	/// <summary>
	/// Fixed fires from this object's own position; RandomFromSide picks a point on a circle around
	/// the view centre (see getFirePositionAngle).
	/// </summary>
	public enum FireMode
	{
		Fixed,
		RandomFromSide
	}

	[Header("Fireball spawning")]
	public FireMode fireMode = FireMode.RandomFromSide;

	/// <summary>
	/// Degrees measured clockwise from straight up: x is the minimum and y the maximum passed to
	/// RandomModel.Range.
	/// </summary>
	[Tooltip("Min / Max angles from vertical to spawn, 0=top, 180 = bottom, etc")]
	public Vector2 firingSideAngles = new Vector2(130f, 160f);
	/// <summary>
	/// When set, each shot has a RandomModel.Bool chance of negating the angle, which moves it to
	/// the left side of the view.
	/// </summary>
	public bool firingMirrorSides = true;

	/// <summary>
	/// Speed min/max used when cameraMoveRate is 0; fireSpeedsFast below is used at rate 1, with a
	/// linear blend between.
	/// </summary>
	public Vector2 fireSpeedsSlow = new Vector2(8,10);
	public Vector2 fireSpeedsFast = new Vector2(10,12);
	public Vector2 fireScaleRangeMinMax = new Vector2(.5f,1f);
	[Tooltip("Delay until firing a new fireball")]
	public float fireTime = 5f;
	/// <summary>
	/// Interval used while useFirstFireTime is true, which holds from start or reset until
	/// disable() is called.
	/// </summary>
	[Tooltip("Delay until firing a new fireball - Until one has been collected")]
	public float fireTimeStart = 3f;

	/// <summary>
	/// Replaces the running countdown when a projectile is collected, so the next shot comes this
	/// many seconds after the pickup.
	/// </summary>
	public float delayAfterCollect = 5f;

	public IBallisticSpawnerDelegate spawnDelegate;
	/// <summary>
	/// Set by disable() and cleared by enable() or reset(); while set, Update stops counting down
	/// and isActive reports false.
	/// </summary>
	bool disableUntilHeight = false;
	float timeRemain;
	private bool useFirstFireTime = true;

	public GameObject prefab;
	public GameObject helperPrefab;
	/// <summary>
	/// Built in startInstance, so spawnItem checks it for null when it runs before that.
	/// </summary>
	PrefabPool prefabPool;
	/// <summary>
	/// Projectile GameObject from the most recent triggerEntered; consumeItem deactivates it.
	/// </summary>
	GameObject lastHitItem;

	bool helpersEnabled;

	[Header("Velocity Tracking")]
	ColorSwitchCamera gameCamera;
	/// <summary>
	/// smoothTarget trails the camera position and smoothVelocity is the SmoothDamp state that goes
	/// with it.
	/// </summary>
	Vector3 smoothTarget, smoothVelocity;
	float cameraMoveRate;
	public float smoothTimeCamera = 2f;
	public float smoothSpeedMax = 10f;
	/// <summary>
	/// x is the lag distance where speed starts rising above the slow range and y the distance
	/// where it reaches the fast range.
	/// </summary>
	public Vector2 cameraTrackingSlowFast = new Vector2(1f,3f);

	/// <summary>
	/// Warms the pool with one instance of each prefab and arms the first countdown with
	/// fireTimeStart.
	/// </summary>
	protected override void startInstance()
	{
		// initialize pools
		prefabPool = new PrefabPool(transform);
		prefabPool.warmup(prefab, 1);
		prefabPool.warmup(helperPrefab, 1);
		setupDelegate();

		useFirstFireTime = true;
		timeRemain = fireTimeStart;

		lastHitItem = null;
	}

	public void setDelegate(IBallisticSpawnerDelegate del)
	{
		spawnDelegate = del;	
	}

	/// <summary>
	/// Also snaps the smoothed position onto the new camera so its first frame does not read as a
	/// large lag.
	/// </summary>
	public void trackCamera(ColorSwitchCamera newCam) {
		gameCamera = newCam;
		resetCameraSpeed();
	}

	/// <summary>
	/// Camera tracking runs before the disabled check, so the rate stays current while firing is
	/// paused.
	/// </summary>
	void Update()
	{
		updateCameraSpeed();

		if (disableUntilHeight)
			return;
		
		timeRemain -= TimeModel.Instance.deltaTime(TimeModel.Channel.Level);
		if (timeRemain <= 0) {
			// The countdown is rearmed before firing; a frame that overshoots by a fraction of a
			// second loses that fraction rather than carrying it over.
			timeRemain = useFirstFireTime ? fireTimeStart : fireTime;
			fire();
		}
	}

	void resetCameraSpeed() {
		if (gameCamera != null) {
			smoothTarget = gameCamera.transform.position;
			smoothVelocity = Vector3.zero;
		}
	}

	/// <summary>
	/// Converts how far the real camera is ahead of its lagged copy into cameraMoveRate.
	/// </summary>
	void updateCameraSpeed() {
		if (gameCamera != null) {
			// update smooth damped camera position vector
			Vector3 p = gameCamera.transform.position;
			smoothTarget = Vector3.SmoothDamp(smoothTarget, gameCamera.transform.position, ref smoothVelocity, smoothTimeCamera, smoothSpeedMax, TimeModel.Instance.deltaTime(TimeModel.Channel.Level));

			// Any drop of the camera below the smoothed height forces the slowest speeds.
			if (p.y < smoothTarget.y) { // moving down, turtle down
				cameraMoveRate = 0; 
			} else { // test movement magnitude
				Vector3 d = p - smoothTarget;
				float dist = d.magnitude;
				// Linear ramp: with the default (1, 3), a lag of 2 gives (2 - 1) / (3 - 1) = 0.5
				// and lags of 1 or less give 0.
				if (cameraTrackingSlowFast.y > cameraTrackingSlowFast.x) { // mag above (x to get full range)
					// full range of movement
					cameraMoveRate = Mathf.Clamp01((dist - cameraTrackingSlowFast.x) / (cameraTrackingSlowFast.y - cameraTrackingSlowFast.x) );
				} else { // else full bang
					// When y is not above x the ramp would divide by zero or a negative, so the
					// rate becomes a step at x.
					if (dist > cameraTrackingSlowFast.x) {
						// full bang
						cameraMoveRate = 1; 
					} else {
						// full slow
						cameraMoveRate = 0;
					}
				}
			}
		}
	}

	/// <summary>
	/// Logs the camera height, smoothed height, lag distance and rate.
	/// </summary>
	void reportCameraParams() {
		Vector3 p = gameCamera.transform.position;
		Vector3 d = p - smoothTarget;
		float dist = d.magnitude;
		Debug.LogFormat("Camera pos {0} tracked {1} dist {2} rate {3}", p.y, smoothTarget.y, dist, cameraMoveRate);
	}

	public override bool isActive() {
		return !disableUntilHeight;
	}

	/// <summary>
	/// Returns to the first-fire interval and drops any built-up camera lag.
	/// </summary>
	public override void reset()
	{
		base.reset();
		disableUntilHeight = false;
		useFirstFireTime = true;
		timeRemain = fireTimeStart;
		resetCameraSpeed();
	}

	public void enable() {
		disableUntilHeight = false;
	}

	/// <summary>
	/// Also switches later countdowns to fireTime, so once enable() is called the shorter start
	/// interval is no longer used.
	/// </summary>
	public void disable() {
		disableUntilHeight = true;
		useFirstFireTime = false;
	}

	public void enableHelpers() {
		helpersEnabled = true;
	}

	/// <summary>
	/// Besides blocking new helpers, returns every pooled helper instance to its inactive state.
	/// </summary>
	public void disableHelpers() {
		helpersEnabled = false;
		if (helperPrefab != null) {
			prefabPool.deactivateAll(helperPrefab);
		}
	}

	/// <summary>
	/// Aims at the top edge of the view, just past the centre on the side away from the launch
	/// point.
	/// </summary>
	Vector3 getFireTargetPosition(Vector3 firePos) {

		// estimate target positions based on ball velocity
		Transform camXform = ColorSwitchCamera.instance.transform;
		Vector3 cameraPos = camXform.position;
		Vector3 spawnDist = transform.position - cameraPos;
		// Depth of this spawner in front of the camera along world forward, used as the viewport z
		// so the point lands on the spawner's plane.
		float toSpawnDir = Vector3.Dot(Vector3.forward, spawnDist);

		// get vector to the cannon from the camera
		Vector3 camToFireDir = firePos - cameraPos;

		// negate proportional to cannon side of camera
		float sign = Vector3.Dot(camXform.right, camToFireDir);

		Vector3 v;
		// Launch point left of the camera aims at viewport x 0.55, otherwise at 0.45, so shots
		// lean across the middle.
		if (sign < 0) {
			v = new Vector3(.55f, 1f, toSpawnDir);
		} else {
			v = new Vector3(.45f, 1f, toSpawnDir);
		}

		Vector3 targetPoint = ColorSwitchCamera.instance.ViewportToWorldPoint(v);

		return targetPoint;

	}

	Vector3 getFirePosition() {
		switch (fireMode) {
		case FireMode.RandomFromSide:
			return getFirePositionAngle();
		case FireMode.Fixed: break;
		}
		return transform.position;
	}

	/// <summary>
	/// Places the launch point on a circle around the view centre whose radius is the
	/// centre-to-corner distance, so it sits at or beyond the screen edge.
	/// </summary>
	Vector3 getFirePositionAngle() {
		
		float angle = RandomModel.Range(firingSideAngles.x, firingSideAngles.y);
		// Negating swaps the sign of the sine, so an angle of 150 gives x -0.5 instead of 0.5.
		if (firingMirrorSides && RandomModel.Bool()) {
			angle = -angle; // mirror RHS / LHS
		}

		// cast a straight vertical line through the side of the screen and account for the angle
		Vector3 cameraPos = ColorSwitchCamera.instance.transform.position;
		Vector3 spawnDist = transform.position - cameraPos;
		float toSpawnDir = Vector3.Dot(Vector3.forward, spawnDist);

		Vector3 origin = ColorSwitchCamera.instance.ViewportToWorldPoint(new Vector3(0, 0f, toSpawnDir));
		Vector3 center = ColorSwitchCamera.instance.ViewportToWorldPoint(new Vector3(.5f, .5f, toSpawnDir));
		Vector3 toCenterDist = center - origin;
		// Distance from the bottom-left viewport corner to the centre, i.e. half the view diagonal
		// at that depth.
		float range = toCenterDist.magnitude;

		// rotate around circle
		float radAngle = Mathf.Deg2Rad * angle;
		// Sine drives x and cosine y, so 0 is straight up, 90 is to the right and 180 is straight
		// down; 150 lands at 0.5 right and 0.866 down times the radius.
		Vector3 firePos = center + new Vector3(Mathf.Sin(radAngle), Mathf.Cos(radAngle), 0) * range;
		return firePos;
	}

	// return a firing vector to get to the destination using raw speed and gravity scale
	Vector3 computeFiringVelocity(Vector3 fromPos, Vector3 toPos, float gravScale) {
		// For a target above, the vertical speed sqrt(2·|g|·dy) makes the apex reach the target
		// height; with g = -9.81 and dy = 5 that is about 9.9, the apex comes after about 1.01 s,
		// and a dx of 3 needs about 2.97 horizontally.
		Vector2 gravVelocity = Physics2D.gravity * gravScale;

		// determine delta position
		Vector3 deltaPos = toPos - fromPos;
		// if we are firing at above
		if (deltaPos.y > 0) { 
			// determine height to clear using trajectory equation - see: https://en.wikipedia.org/wiki/Equations_of_motion
			float calcHeight = Mathf.Sqrt(Mathf.Abs(2 * gravVelocity.y * deltaPos.y));
			// determine time to reach that peak characteristic
			float peakTime = calcHeight/Mathf.Abs(gravVelocity.y);
			// determine x velocity needed to move at the specified        
			float targetXspeed = deltaPos.x / peakTime;
			// return computed velocity factored by height
			return new Vector3(targetXspeed, calcHeight, 0);
		} else {
			// else posses are equal, just fire straight
			return deltaPos.normalized * 10f;
		}
	}

	/// <summary>
	/// The position is set before the velocity, and the triggers are wired before the delegate
	/// hears of the new item.
	/// </summary>
	void fire()
	{
		GameObject item = prefabPool.getInstance(prefab);
		setupTriggers(item);

		Rigidbody2D rBody = item.GetComponentInChildren<Rigidbody2D>();

		Vector3 startPos = getFirePosition();
		Vector3 targetPos = getFireTargetPosition(startPos);

		item.transform.position = startPos;

		if (rBody != null)
		{
			// Clears velocity left from the instance's previous use before a new one is set.
			rBody.velocity = Vector2.zero;

			Vector3 pathVector = targetPos - startPos;
			pathVector.Normalize();

			rBody.WakeUp();
			// At rate 0.5 with the defaults the range is Lerp((8,10),(10,12),0.5) = (9,11), and
			// the speed is drawn from it.
			Vector2 fireSpeedForCameraMoveRate = Vector2.Lerp(fireSpeedsSlow, fireSpeedsFast, cameraMoveRate);
			float fireSpeed = RandomModel.Range(fireSpeedForCameraMoveRate.x, fireSpeedForCameraMoveRate.y);
			// Initial velocity points straight at the target; assigning to the 2D velocity drops
			// the z part.
			Vector3 speed = pathVector * fireSpeed;

			// add fire
			rBody.velocity = speed;
		}

		float scale = RandomModel.Range(fireScaleRangeMinMax.x, fireScaleRangeMinMax.y);
		Vector3 s = Vector3.one * scale;
		ParticleSystem[] ps = item.GetComponentsInChildren<ParticleSystem>();
		// With particle systems present, only their transforms are resized and the root keeps its
		// scale; otherwise the root itself is scaled.
		if (ps != null && ps.Length > 0) {
			foreach(ParticleSystem p in ps) {
				p.transform.localScale = s;
			}
		} else {
			item.transform.localScale = s;
		}

		// maybe add a helper
		if (helpersEnabled && helperPrefab != null) {
			// Parented without keeping its world position, so the helper sits at the projectile's
			// local origin.
			GameObject helper = prefabPool.getInstance(helperPrefab);
			helper.transform.SetParent(item.transform, false);
		}

		// tell callback
		if (spawnDelegate != null)
		{
			spawnDelegate.itemSpawned(this, item);
		}
	}

	/// <summary>
	/// Expects triggerEntered to have set lastHitItem first; only that projectile is hidden and the
	/// spawner itself stays live, with the countdown pushed to delayAfterCollect.
	/// </summary>
	public override void consumeItem()
	{
		lastHitItem.Deactivate();
		timeRemain = delayAfterCollect;
	}

	/// <summary>
	/// Instead of showing a single item, returns every pooled projectile to inactive.
	/// </summary>
	public override void spawnItem(bool animated=false)
	{
		// nothing should be activated yet
		if (prefabPool != null) {
			prefabPool.deactivateAll(prefab);
		}
	}

	/// <summary>
	/// triggerObj is the collider of the CollectibleTrigger on a fired projectile, set up by
	/// setupTriggers(item) in fire().
	/// </summary>
	public override void triggerEntered(Collider2D other, Collider2D triggerObj)
	{
		if (triggerObj != null)
			lastHitItem = triggerObj.gameObject;

		ColorBall cb = other.gameObject.GetComponent<ColorBall>();
		if (cb != null) {
			gameDelegate.collectItem(this, cb, null);
		}
	}

	/// <summary>
	/// Editor view: an orange line from the camera (flattened to z 0) to the smoothed position, and
	/// a yellow upward bar whose length is cameraMoveRate.
	/// </summary>
	void OnDrawGizmos() {
		if (gameCamera != null) {
			Gizmos.color = Colors.orange();
			Vector3 c = gameCamera.transform.position;
			c.z = 0;
			Gizmos.DrawLine(c, smoothTarget);

			Gizmos.color = Colors.yellow();
			Gizmos.DrawLine(c, c + Vector3.up * cameraMoveRate);
		}
	}
}
