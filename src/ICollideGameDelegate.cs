/// <summary>
/// Brick-mode contacts reported by LevelItemBrick: a ball touching a wall, touching a brick, and a
/// brick taking the damage of the ball's ObstacleDamageModel.
/// </summary>
public interface ICollideGameDelegate {
	void ballHitBoundary(ColorBall ball, LevelItemBrick brick);
	void ballHitBrick(ColorBall ball, LevelItemBrick brick);
	void brickDamaged(LevelItemBrick brick, ObstacleDamageModel dmg);
}
