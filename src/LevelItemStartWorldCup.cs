using UnityEngine;

/// <summary>
/// Start marker for the goal mode: the level's control style and whether the ball sticks to
/// obstacles of its colour. These override the mode controller's inspector values.
/// </summary>
public class LevelItemStartWorldCup : Tether.LevelItemStart {
	[Header("Level controls")]
	public GameModeControllerWorldCup.ControlMode controlMode = GameModeControllerWorldCup.ControlMode.TapHold;
	public bool stickToObstacles = false;
}
