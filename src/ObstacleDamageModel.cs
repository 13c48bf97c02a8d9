using UnityEngine;

/// <summary>
/// How hard a ball hits bricks. A ball without one deals a single hit per contact.
/// </summary>
public class ObstacleDamageModel : MonoBehaviour {
	[Tooltip("Hits dealt to a brick per contact")]
	public int damage = 1;
	[Tooltip("Break any brick on contact")]
	public bool killOnContact = false;
}
