using UnityEngine;

/// <summary>
/// The colour-ball round: score, stars collected and when the round started. One session lives
/// across scene loads.
/// </summary>
public class GameSessionColorSwitch : GameSession {
	public static GameSessionColorSwitch ActiveGame { get; set; }

	public float stars;
	/// <summary>
	/// Time.timeSinceLevelLoad when the round started.
	/// </summary>
	public float gameStartTime;

	public GameSessionColorSwitch() {
		resetScore();
	}

	public void resetScore() {
		score = 0;
		stars = 0;
		gameStartTime = Time.timeSinceLevelLoad;
	}
}
