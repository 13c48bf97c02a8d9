/*
 * Places wall transforms on the four edges of the camera view, and optionally a fifth at the
 * camera's x and y, at a depth equal to the negated camera z. With the camera at negative z facing
 * +z, that depth is the z=0 plane. The walls are placed once in Start and again each time
 * enableBoundary is called.
 */
using UnityEngine;
using Tether;

// Align 4 colliders within the camera view to collide with the screen edges
public class CameraColliderAligner : MonoBehaviour
{
	private Camera mCam;
	private Transform mTransform;

	/// <summary>
	/// Indices 0 to 3 are the left, right, top and bottom walls and must all be set while
	/// boundaryEnabled is true; index 4 is optional and keeps its own z.
	/// </summary>
	public Transform[] boundaries;
	[Header("Boundaries")]
	public bool boundaryEnabled = true;
	
	private void Awake() {
		mTransform = transform;
		mCam = GetComponent<Camera>();
	}

	// Use this for initialization
	void Start () {
		// Runs only here and in enableBoundary, so the walls do not follow later camera moves.
		updateBoundaries();
	}

	public void disableBoundary() {
		boundaryEnabled = false;
		for (int i = 0; i < boundaries.Length; ++i) {
			boundaries[i].gameObject.Deactivate();
		}
	}	
	
	/// <summary>
	/// collideAll picks which LayerModel layer the walls use; the walls are then repositioned
	/// because they may be out of date.
	/// </summary>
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
		updateBoundaries();
	}
	
	void updateBoundaries() {
		if (boundaryEnabled) {
			// Viewport z is a distance from the camera, so a camera at z=-10 gives corners 10
			// units ahead.
			var bottomLeft = new Vector3 (0.0F, 0.0F, -mTransform.position.z);
			var topRight = new Vector3 (1.0F, 1.0F, -mTransform.position.z);
			var bl = mCam.ViewportToWorldPoint (bottomLeft);
			var tr = mCam.ViewportToWorldPoint (topRight);
			
			var mid = Vector3.Lerp(bl, tr, 0.5f);
			
			boundaries[0].position = new Vector3(bl.x, mid.y, mid.z);
			boundaries[1].position = new Vector3(tr.x, mid.y, mid.z);
			boundaries[2].position = new Vector3(mid.x, tr.y, mid.z);
			boundaries[3].position = new Vector3(mid.x, bl.y, mid.z);

			if (boundaries.Length > 4) {
				var camPos = mTransform.position;
				boundaries[4].position = new Vector3(camPos.x, camPos.y, boundaries[4].position.z);
			}
		}
	}
}
