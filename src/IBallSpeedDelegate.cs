/// <summary>
/// Gives a sliding ball its speed for each speed step.
/// </summary>
public interface IBallSpeedDelegate {
	int limitSpeedSteps(int step);
	float getSpeedForStep(int step);
}
