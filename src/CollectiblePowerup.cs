/*
 * Lets a collectible's type be changed at runtime, swapping the sprite when one is assigned.
 */
using UnityEngine;

using Tether;

public class CollectiblePowerup : Collectible
{
	public void setPowerup(Type newType, Sprite newSprite)
	{
		type = newType;
		if (sprite != null) {
			sprite.sprite = newSprite;	
		}
	}
}
