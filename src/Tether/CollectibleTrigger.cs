/*
 * Forwards trigger contacts on a child collider to the Collectible assigned by setupTriggers,
 * passing this object's own collider.
 */
using UnityEngine;

namespace Tether {
	public class CollectibleTrigger : MonoBehaviour {

		public Collectible parent;
		private Collider2D mCol;

		private void Start() {
			mCol = GetComponent<Collider2D>();
		}

		private void OnTriggerEnter2D(Collider2D other) {
			if (parent != null) {
				parent.triggerEntered(other, mCol);
			}
		}
	}
}
