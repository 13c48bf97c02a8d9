/*
 * On Start, reparents this object under an object carrying targetTag, keeping its world placement
 * when keepStartPosition is set.
 */
using UnityEngine;

public class AttachToTaggedObject : MonoBehaviour
{
	public string targetTag = string.Empty;

	public bool keepStartPosition;

	// Use this for initialization
	void Start ()
	{
		var target = GameObject.FindGameObjectWithTag(targetTag);

		if(target != null)
		{
			transform.SetParent(target.transform, keepStartPosition);
		}
	}
}
