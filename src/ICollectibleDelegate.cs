using Tether;

/// <summary>
/// Hears of collectibles spawning and being touched by a ball or a paddle.
/// </summary>
public interface ICollectibleDelegate {
	void itemSpawning(Collectible item);
	/// <summary>
	/// One of withBall and withPaddle is null.
	/// </summary>
	void collectItem(Collectible item, ColorBall withBall, ColorPaddle withPaddle);
}
