/// <summary>
/// Hears a ball entering and leaving a current (TriggerSwitchCurrent).
/// </summary>
public interface ICurrentFlowGameDelegate {
	void ballEnteredCurrentFlow(ColorBall ball, TriggerSwitchCurrent flow);
	void ballExitedCurrentFlow(ColorBall ball, TriggerSwitchCurrent flow);
}
