/// <summary>
/// The state of one round of play.
/// </summary>
public class GameSession {
	/// <summary>
	/// False while the app is in the background; starts true.
	/// </summary>
	public static bool appInForeground = true;

	public float score;
}
