/// <summary>
/// Hears a ball entering a gravity switch (TriggerSwitchGravity). The trigger counts the use after
/// the call, so timesUsed is still 0 on the first entry.
/// </summary>
public interface IGravityGameDelegate {
	void ballEnteredGravity(ColorBall ball, TriggerSwitchGravity grav);
}
