using UnityEngine;

/// <summary>
/// Hears a ball, or a pushed PhysicalObstacle, entering a goal (TriggerScoreGoal). goalPlayer and
/// goalAI say whose goal it is.
/// </summary>
public interface IGoalGameDelegate {
	void ballEnteredGoal(ColorBall ball, GameObject goal, bool goalPlayer, bool goalAI);
	void obstacleEnteredGoal(PhysicalObstacle ob, GameObject goal);
}
