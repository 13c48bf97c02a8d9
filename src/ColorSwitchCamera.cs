/*
 * A camera controller that moves the camera every LateUpdate according to one of four tracking
 * styles and keeps boundary and kill walls on the screen edges. smoothTarget and smoothVelocity
 * are shared by every tracking and snap path. Snaps reset the velocity so that Vector3.SmoothDamp
 * does not carry motion over from before the jump. Fixed style recomputes its position only when
 * fixedPositionNeedsUpdate is raised. The walls move only when updateBoundaries runs, either
 * directly, through trackObject, or one frame after requestBoundaryUpdate.
 */
using UnityEngine;
using System.Collections.Generic;
using Tether;

public class ColorSwitchCamera : MonoBehaviour {

	/// <summary>
	/// Assigned in Awake, so the last instance to wake is the one exposed.
	/// </summary>
	public static ColorSwitchCamera instance;

	public enum TrackingStyle
	{
		AlongVector,
		Absolute,
		Fixed,
		AlongRay
	}

	private Camera mCam;
	private Transform mTransform;

	public float moveThreshold = 1.0f; // distance before tracking with an object - 0 for immediate
	public float startPosScreenOffset = 0.25f;  // gameplay offset up from center
	public GameObject focusObj;
	public List<Transform> secondaryTargets;
	public float transitionTime = 1.0f;
	public float targetWidth = 5;
	public Ray trackingRay;
	public Vector3 moveDir;
	public bool useCustomWidth;

	private Vector3 smoothTarget;
	private Vector3 smoothVelocity;
	public bool useSmoothTarget;
	/// <summary>
	/// Set by moveToTarget and moveDownToTarget, this lets the along-vector and along-ray styles
	/// move backwards using smoothTimeDown. It is cleared as soon as the focus gets ahead by more
	/// than moveThreshold.
	/// </summary>
	private bool adjustDownward;

	/// <summary>
	/// float.MaxValue leaves SmoothDamp speed unlimited, so only the smooth times shape the motion.
	/// </summary>
	private float maxSpeed = float.MaxValue;
	public float smoothTime = 0.5f;
	public float smoothTimeDown = 0.5f;

	private float targetAngle;
	private float smoothVelAng;

	[Header("Fixed tracking mode")]
	public float fixedFrameWidth = 8;
	public float fixedFrameHeight = 10;
	public Vector3 fixedOffset = Vector3.up * 2;
	/// <summary>
	/// Starts true so that the first Fixed-style LateUpdate places the camera.
	/// </summary>
	private bool fixedPositionNeedsUpdate = true;

	[Header("Angle Smoothing")]
	public float smoothTimeAng = 1;
	public float maxSpeedAng = 180;

	public Transform[] boundaries;
	[Header("Boundaries")]
	public bool boundaryEnabled = true;
	public bool killEnabled = false;
	public Transform[] killBoundaries;

	// terrible hack
	private int updateBoundaryFrames = 0;
	
	/// <summary>
	/// Defaults to AlongVector, the enum's first value.
	/// </summary>
	private TrackingStyle trackingStyle;
	
	private void Awake() {
		instance = this;
		mCam = GetComponent<Camera>();
		mTransform = GetComponent<Transform>();

		secondaryTargets = new List<Transform>();
	}

	// Toggle states are listed above
	public void setTrackingStyle(TrackingStyle newStyle) {
		trackingStyle = newStyle;
		// Raising the flag makes a switch to Fixed place the camera on the next LateUpdate.
		fixedPositionNeedsUpdate = true;
	}

	public Camera getCamera() { return mCam; }

	public void setCustomWidth(float newWidth) {
		targetWidth = newWidth;
		useCustomWidth = true;
	}

	public void moveToStart(Vector3 startPos) {
		
		if (trackingStyle == TrackingStyle.Fixed) {
			fixedPositionNeedsUpdate = true;
		}
		else {
			var currPos = mTransform.position;
			startPos.y = getHeightForScreenZero(startPos.z, startPosScreenOffset);
			
			// With a custom width or safe area, z is set so that targetWidth exactly fills the
			// screen width; otherwise the current depth is kept.
			if (useCustomWidth || SmartCanvas.useSafeArea())
				startPos.z = -getDepthToFrameWidth(targetWidth);
			else startPos.z = currPos.z;
			
			mTransform.position = startPos;
			smoothTarget = startPos;	
			smoothVelocity = Vector3.zero;
		}
	}

	public void moveToTarget() {

		if (trackingStyle == TrackingStyle.Fixed) {
			fixedPositionNeedsUpdate = true;
		}
		else {
			var currPos = mTransform.position;
			var newPos = focusObj.transform.position;
			
			if (useCustomWidth || SmartCanvas.useSafeArea())
				newPos.z = -getDepthToFrameWidth(targetWidth);
			else newPos.z = currPos.z;
			
			mTransform.position = newPos;
			smoothTarget = newPos;	
			smoothVelocity = Vector3.zero;
			adjustDownward = true;
		}
	}

	/// <summary>
	/// Only retargets smoothing, with no jump and no velocity reset, so the descent is eased by
	/// later LateUpdates.
	/// </summary>
	public void moveDownToTarget() {
		var currPos = mTransform.position;
		var newPos = focusObj.transform.position;
		newPos.z = currPos.z;
		smoothTarget = newPos;
		adjustDownward = true;
	}

	public void snapToPosition(Vector3 focusPos) {
		switch (trackingStyle) {
			case TrackingStyle.Fixed:
			{
				snapToPositionFixed(focusPos);
				break;
			}
			case TrackingStyle.Absolute:
			{
				snapToPositionAbsolute(focusPos);
				break;
			}
			case TrackingStyle.AlongVector:
			case TrackingStyle.AlongRay:
			// AlongRay snaps in the same way as AlongVector.
			default:
			{
				snapToPositionAlongVector(focusPos);
				break;
			}
		}
	}

	private void snapToPositionAlongVector(Vector3 focusPos) {
		var currPos = mTransform.position;
		
		if (useCustomWidth || SmartCanvas.useSafeArea())
			focusPos.z = -getDepthToFrameWidth(targetWidth);
		else focusPos.z = currPos.z;
		
		mTransform.position = focusPos;
		smoothTarget = focusPos;
		smoothVelocity = Vector3.zero;
	}

	public void trackObject(GameObject obj) {
		// Walls are placed at the current camera position before the focus changes.
		updateBoundaries();
		focusObj = obj;
	}

	public void addSecondaryTarget(Transform xform) {
		secondaryTargets.Add(xform);
	}

	public void clearSecondaryTargets() {
		secondaryTargets.Clear();
	}

	public void setMoveDirection(Vector3 dir) {
		moveDir = dir;
	}

	public void setTargetAngle(float ang) {
		targetAngle = ang;
	}

	public void setTrackingRay(Vector3 pos, Vector3 dir) {
		trackingRay = new Ray(pos, dir);
	}

	public void disableBoundary() {
		boundaryEnabled = false;
		for (int i = 0; i < boundaries.Length; ++i) {
			boundaries[i].gameObject.Deactivate();
		}
		for (int i = 0; i < killBoundaries.Length; ++i) {
			killBoundaries[i].gameObject.Deactivate();
		}
	}

	public void enableBoundary(bool collideAll) {

		int layer = LayerModel.BoundaryLayer;

		if (!collideAll) {
			layer = LayerModel.BoundaryBallsOnlyLayer;
		}

		boundaryEnabled = true;
		for (int i = 0; i < boundaries.Length; ++i) {
			boundaries[i].gameObject.Activate();
			boundaries[i].gameObject.layer = layer;
		}
	}

	public void enableKill() {

		killEnabled = true;
		for (int i = 0; i < killBoundaries.Length; ++i) {
			killBoundaries[i].gameObject.Activate();
		}
	}

	public void disableKill() {

		killEnabled = false;
		for (int i = 0; i < killBoundaries.Length; ++i) {
			killBoundaries[i].gameObject.Deactivate();
		}
	}

	public void requestBoundaryUpdate() {
		// Consumed in LateUpdate after tracking, so the walls follow the position the camera
		// reached that frame.
		updateBoundaryFrames = 1;
	}
	
	// Update is called once per frame
	public void LateUpdate () {
		updateTracking();

		// Terrible hack
		if (updateBoundaryFrames > 0) {
			updateBoundaryFrames--;
			updateBoundaries();
		}
	}

	private void updateTracking() {
		switch (trackingStyle) {
			case TrackingStyle.Fixed:
			{
				updateTrackingFixed();
				break;
			}
			case TrackingStyle.Absolute:
			{
				updateTrackingAbsolute();
				updateTrackingAngle();
				break;
			}
			case TrackingStyle.AlongRay:
			{
				// With no focus object the camera holds still.
				if (focusObj != null)
					updateTrackingAlongRay();
				break;
			}
			case TrackingStyle.AlongVector:
			default:
			{
				if (focusObj != null)
					updateTrackingAlongVector();
				break;
			}
		}
	}

	private void updateTrackingFixed() {
		// The position is computed once per request rather than every frame.
		if (!fixedPositionNeedsUpdate) return;
		fixedPositionNeedsUpdate = false;

		var focusPos = Vector3.zero;
		if (focusObj != null)
			focusPos = focusObj.transform.position;
		focusPos.x = 0;
		focusPos += fixedOffset;

		var widthDepth = getDepthToFrameWidth(fixedFrameWidth);
		var heightDepth = getDepthToFrameHeight(fixedFrameHeight);
		// The deeper of the two depths is taken so that both the frame width and the frame height
		// fit. Example: with fov 60 and aspect 0.5, width 8 needs 13.86 and height 10 needs 8.66,
		// so z becomes -13.86.
		focusPos.z = -Mathf.Max(widthDepth, heightDepth);

		mTransform.position = focusPos;
		smoothTarget = focusPos;	
		smoothVelocity = Vector3.zero;
	}

	private void updateTrackingAlongRay() {
		var currPos = mTransform.position;
		var objPos = focusObj.transform.position;
		
		var dv = objPos - currPos;
		
		var goalPosition = mTransform.position;
		var fwSpeed = smoothTime;
		// dot is how far the focus leads along the ray; only the excess beyond moveThreshold moves
		// the goal. Example: threshold 1 and dot 3 advance the goal by 2. While adjustDownward is
		// set, a negative excess pulls the goal backwards.
		var dot = Vector3.Dot(dv, trackingRay.direction);
		if (dot > moveThreshold)
		{
			goalPosition += trackingRay.direction * (dot - moveThreshold);
			adjustDownward = false;
		}
		else if (adjustDownward)
		{
			fwSpeed = smoothTimeDown;
			goalPosition += trackingRay.direction * (dot - moveThreshold);
		}
		
		// With useSmoothTarget, the target only ratchets forward, replaced when the new goal lies
		// further along the direction.
		if (useSmoothTarget) {
			dv = smoothTarget - goalPosition;
			dot = Vector3.Dot(dv, trackingRay.direction);
			if (dot < 0) {
				smoothTarget = goalPosition;
			}
		}
		else {
			smoothTarget = goalPosition;
		}

		// Pulls smoothTarget 30% toward the ray line, using the part of the offset perpendicular
		// to the direction, after zeroing the offset's z.
		var o = trackingRay.origin - smoothTarget;
		o.z = 0;
		var proj = Vector3.Dot(o, trackingRay.direction);
		var dst = (o - trackingRay.direction * proj);
		smoothTarget = smoothTarget + (dst * 0.3f);
		
		// Time comes from the Level channel of TimeModel, so level time scaling affects the
		// camera's easing.
		var goalPos = Vector3.SmoothDamp(mTransform.position, smoothTarget, ref smoothVelocity, fwSpeed, maxSpeed, TimeModel.Instance.deltaTime(TimeModel.Channel.Level));
		
		mTransform.position = goalPos;
	}

	/// <summary>
	/// Same lead-and-threshold logic as the ray style, along moveDir and without the lateral pull
	/// toward a line.
	/// </summary>
	private void updateTrackingAlongVector() {
		var currPos = mTransform.position;
		var objPos = focusObj.transform.position;
		
		var dv = objPos - currPos;
		
		var goalPosition = mTransform.position;
		var fwSpeed = smoothTime;
		var dot = Vector3.Dot(dv, moveDir);
		if (dot > moveThreshold)
		{
			goalPosition += moveDir * (dot - moveThreshold);
			adjustDownward = false;
		}
		else if (adjustDownward)
		{
			fwSpeed = smoothTimeDown;
			goalPosition += moveDir * (dot - moveThreshold);
		}
		
		if (useSmoothTarget) {
			dv = smoothTarget - goalPosition;
			dot = Vector3.Dot(dv, moveDir);
			if (dot < 0) {
				smoothTarget = goalPosition;
			}
		}
		else {
			smoothTarget = goalPosition;
		}
		
		var goalPos = Vector3.SmoothDamp(mTransform.position, smoothTarget, ref smoothVelocity, fwSpeed, maxSpeed, TimeModel.Instance.deltaTime(TimeModel.Channel.Level));
		
		mTransform.position = goalPos;
	}

	private void updateTrackingAbsolute() {
		var currPos = mTransform.position;
		Vector3 objPos;
		if (focusObj == null) {
			objPos = mTransform.position;
		}
		else {
			objPos = focusObj.transform.position;
		}

		// Averages the focus with all secondary targets. Example: a focus at (0,0) with one
		// secondary at (4,2) gives (2,1). With no focus object, the camera's own position counts
		// as the focus.
		if (secondaryTargets.Count > 0) {
			for (int i = 0; i < secondaryTargets.Count; ++i) {
				objPos += secondaryTargets[i].position;
			}
			objPos /= 1 + secondaryTargets.Count;
		}
		
		float fwSpeed = smoothTime;
		smoothTarget = objPos;
		// Depth is held, so only x and y are tracked.
		smoothTarget.z = currPos.z;
		var goalPos = Vector3.SmoothDamp(mTransform.position, smoothTarget, ref smoothVelocity, fwSpeed, maxSpeed, TimeModel.Instance.deltaTime(TimeModel.Channel.Level));
		mTransform.position = goalPos;

	}

	private void snapToPositionAbsolute(Vector3 focusPos) {
		var currPos = mTransform.position;
		
		if (secondaryTargets.Count > 0) {
			for (int i = 0; i < secondaryTargets.Count; ++i) {
				focusPos += secondaryTargets[i].position;
			}
			focusPos /= 1 + secondaryTargets.Count;
		}
		
		smoothTarget = focusPos;
		smoothTarget.z = currPos.z;
		smoothVelocity = Vector3.zero;

		mTransform.position = smoothTarget;
	}

	private void snapToPositionFixed(Vector3 focusPos) {
		fixedPositionNeedsUpdate = true;
	}

	private void updateTrackingAngle() {
		// SmoothDampAngle handles the wrap at 360 degrees; x and y rotation are forced to zero.
		float newAngle = Mathf.SmoothDampAngle(mTransform.eulerAngles.z, targetAngle, ref smoothVelAng, smoothTimeAng, maxSpeedAng, TimeModel.Instance.deltaTime(TimeModel.Channel.Level));
		mTransform.eulerAngles = new Vector3(0, 0, newAngle);
	}

	// Camera helper methods
	public Vector3 ViewportToWorldPoint(Vector3 pos) {
		return mCam.ViewportToWorldPoint(pos);
	}

	public Vector3 WorldToScreen(Vector3 pos) {
		return mCam.WorldToScreenPoint(pos);
	}

	public float getHeightForScreenZero(float depth, float targetRatio) {
		// The ray passes through the horizontal centre at targetRatio of screen height. Ray
		// directions are unit length, so the result is the y component at distance depth along
		// that ray.
		var point = new Vector3(SmartCanvas.width * 0.5f, SmartCanvas.height * targetRatio, 0);
		var ray = mCam.ScreenPointToRay (point);
		return (ray.direction * depth).y;
	}

	/// <summary>
	/// When boundaries are disabled, only the kill walls are placed, and only if killing is
	/// enabled. Kill walls 0 to 2 mirror the left, right and top boundaries and are skipped when
	/// absent.
	/// </summary>
	public void updateBoundaries() {
		if (!boundaryEnabled) {
			updateKills();
		}
		else {
			var bottomLeft = new Vector3 (0.0F, 0.0F, -mTransform.position.z);
			var topRight = new Vector3 (1.0F, 1.0F, -mTransform.position.z);
			var bl = mCam.ViewportToWorldPoint (bottomLeft);
			var tr = mCam.ViewportToWorldPoint (topRight);
			
			var mid = Vector3.Lerp(bl, tr, 0.5f);
			
			boundaries[0].position = new Vector3(bl.x, mid.y, mid.z);
			boundaries[1].position = new Vector3(tr.x, mid.y, mid.z);
			boundaries[2].position = new Vector3(mid.x, tr.y, mid.z);
			boundaries[3].position = new Vector3(mid.x, bl.y, mid.z);

			if (killBoundaries.Length > 0 && killBoundaries[0] != null) {
				killBoundaries[0].position = new Vector3(bl.x, mid.y, mid.z);
			}
			if (killBoundaries.Length > 1 && killBoundaries[1] != null) {
				killBoundaries[1].position = new Vector3(tr.x, mid.y, mid.z);
			}
			if (killBoundaries.Length > 2 && killBoundaries[2] != null) {
				killBoundaries[2].position = new Vector3(mid.x, tr.y, mid.z);
			}
			
			if (boundaries.Length > 4) {
				var camPos = mTransform.position;
				boundaries[4].position = new Vector3(camPos.x, camPos.y, boundaries[4].position.z);
			}
		}
	}

	/// <summary>
	/// Positions only the left and right kill walls.
	/// </summary>
	private void updateKills() {
		if (!killEnabled) return;

		var bottomLeft = new Vector3 (0.0F, 0.0F, -mTransform.position.z);
		var topRight = new Vector3 (1.0F, 1.0F, -mTransform.position.z);
		var bl = mCam.ViewportToWorldPoint (bottomLeft);
		var tr = mCam.ViewportToWorldPoint (topRight);
		var mid = Vector3.Lerp(bl, tr, 0.5f);

		killBoundaries[0].position = new Vector3(bl.x, mid.y, mid.z);
		killBoundaries[1].position = new Vector3(tr.x, mid.y, mid.z);
	}

	public Vector2 getVisibleBounds() {
		var bottomLeft = new Vector3 (0.0f, 0.0f, mTransform.position.z);
		var topRight = new Vector3 (1.0f, 1.0f, mTransform.position.z);
		var bl = mCam.ViewportToWorldPoint (bottomLeft);
		var tr = mCam.ViewportToWorldPoint (topRight);

		// Returns (lowest y, highest y) of the view corners.
		return new Vector2(Mathf.Min(bl.y, tr.y), Mathf.Max(bl.y, tr.y));
	}

	public float getVisibleRadius() {
		var bottomLeft = new Vector3 (0.0f, 0.0f, mTransform.position.z);
		var topRight = new Vector3 (1.0f, 1.0f, mTransform.position.z);
		var bl = mCam.ViewportToWorldPoint (bottomLeft);
		var tr = mCam.ViewportToWorldPoint (topRight);

		// Half the diagonal between the bottom-left and top-right view corners.
		return (tr - bl).magnitude * 0.5f;
	}

	public Plane[] getFrustumPlanes() {
		return GeometryUtility.CalculateFrustumPlanes(mCam);
	}

	public float getDepthToFrameWidth(float width) {
		// Unity's fieldOfView is vertical, so width is turned into half-height by dividing by
		// aspect. Example: width 5, aspect 0.5 and fov 60 give 5 / tan 30° ≈ 8.66.
		var temp = Mathf.Tan(Mathf.Deg2Rad * mCam.fieldOfView * 0.5f);
		var temp2 = width * 0.5f / mCam.aspect;
		var dst = temp2 / temp;
		
		return dst;		
	}

	public float getDepthToFrameHeight(float height) {
		var temp = Mathf.Tan(Mathf.Deg2Rad * mCam.fieldOfView * 0.5f);
		var temp2 = height * 0.5f;
		var dst = temp2 / temp;

		return dst;		
	}

	private float getWidthAtDepth() {
		float zdist = transform.position.z;
		float temp = Mathf.Tan(Mathf.Deg2Rad * mCam.fieldOfView * 0.5F);
		float xHalfext = zdist * temp;
		float vWidth = 2.0f * xHalfext * mCam.aspect;

		return vWidth;
	}

	public Vector3 worldPos(Vector2 inputPos) {
		var pos = new Vector3(inputPos.x, inputPos.y, 0);
		var ray = mCam.ScreenPointToRay(pos);
		// Projects a screen point onto the z=0 plane. Raycast returns false if the ray is parallel
		// to or points away from the plane, and then a point 100 units along the ray is returned
		// instead.
		var plane = new Plane(Vector3.back, Vector3.zero);
		float t = 0;
		if (plane.Raycast(ray, out t)) {
			return ray.GetPoint(t);	
		}
		else {
			Debug.LogFormat("Camera not pointed to origin from input {0}", inputPos);
			return ray.GetPoint(100); // this should NEVER happen
		}
	}
}
