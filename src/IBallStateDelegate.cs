/// <summary>
/// Hears every state change of a ColorBall.
/// </summary>
public interface IBallStateDelegate {
	void ballChangedState(ColorBall ball, ColorBall.BallState from, ColorBall.BallState to);
}
