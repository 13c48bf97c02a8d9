using UnityEngine;

/// <summary>
/// A player section in the goal mode: the ball is passed from player to player, aiming at each
/// player's target node. Once the ball has reached a player, consumeObstacle marks it as used and
/// its player-node pickups stop counting until the next reset.
/// </summary>
public class LevelItemWorldCup : Tether.LevelItem {
	[Tooltip("Where the ball is aimed at and respawns on this player")]
	public Transform targetNode;
	[Tooltip("Optional marker shown until the player has been used")]
	public GameObject unusedMarker;

	private bool consumed = false;

	/// <summary>
	/// The target node's world position, or the item's own position without one.
	/// </summary>
	public Vector3 getTargetPosition() {
		if (targetNode != null) {
			return targetNode.position;
		}
		return transform.position;
	}

	/// <summary>
	/// Marks the player as used. Player-node pickups still waiting are despawned, so the ball
	/// rolling over them later does not count again. Calling it twice does nothing more.
	/// </summary>
	public void consumeObstacle() {
		if (consumed) {
			return;
		}
		consumed = true;
		if (unusedMarker != null) {
			unusedMarker.Deactivate();
		}
		Tether.Collectible[] nodes = GetComponentsInChildren<Tether.Collectible>();
		for (int i = 0; i < nodes.Length; ++i) {
			if (nodes[i].type == Tether.Collectible.Type.WorldCupPlayerNode && nodes[i].isAvailable()) {
				nodes[i].despawnItem();
			}
		}
	}

	public override void reset() {
		base.reset();
		consumed = false;
		if (unusedMarker != null) {
			unusedMarker.Activate();
		}
	}

	/// <summary>
	/// The section runs from its pivot up along its own up axis for size units, as the launch
	/// sections do, so LevelLayoutDelegateLaunch can chain players end to start.
	/// </summary>
	public override Vector3 getPositionEnd(Vector3 layoutDir) {
		return transform.position + transform.up * size;
	}
	public override Vector3 getPositionStart(Vector3 layoutDir) {
		return transform.position;
	}
}
