using UnityEngine;

/// <summary>
/// What modes and views ask of the game controller: the round's end, a kill, and the summary's
/// buttons.
/// </summary>
public interface IGameControllerDelegate {
	void saveGame();
	void newGame();
	void newSolvableGame();
	void exitGame(bool returnToLevels);
	void restartGame();
	void hitKill(ColorBall ball, GameObject killObject);
	void levelComplete(float summaryDelayTime, TriggerEndGoal trigger);
}
