/*
 * Shows a floating score value as a sprite beside a plus sign; show reports whether the value has
 * a sprite so the caller can fall back to text, and setAlpha fades both parts together.
 */
using UnityEngine;
using Tether;

public class ScoreAddSpriteView : MonoBehaviour
{
	public SpriteRenderer valueSprite;
	public SpriteRenderer plusSprite;
	public Sprite[] sprites;

	public bool show(int value)
	{
		// Update sprite
		switch (value)
		{
			case 1:
			case 2:
			case 3:
			case 4:
			case 5:
				{
					// Values 1 to 5 use sprites 0 to 4; the larger values map to fixed indexes up
					// to 12, so sprites needs at least 13 entries.
					this.valueSprite.sprite = this.sprites[value - 1];
				}
				break;
			case 10:
				{
					this.valueSprite.sprite = this.sprites[6];
				}
				break;
			case 20:
				{
					this.valueSprite.sprite = this.sprites[9];
				}
				break;
			case 25:
				{
					this.valueSprite.sprite = this.sprites[5];
				}
				break;
			case 40:
				{
					this.valueSprite.sprite = this.sprites[8];
				}
				break;
			case 50:
				{
					this.valueSprite.sprite = this.sprites[10];
				}
				break;
			case 100:
				{
					this.valueSprite.sprite = this.sprites[11];
				}
				break;
			case 200:
				{
					this.valueSprite.sprite = this.sprites[12];
				}
				break;
			default:
				{
					return false;
				}
		}

		return true;
	}
	public void setAlpha(float alpha)
	{
		this.plusSprite.color = Colors.white(alpha);
		this.valueSprite.color = Colors.white(alpha);
	}
}
