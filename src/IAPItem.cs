/// <summary>
/// The in-app purchases. ToString() is the inventory item id and the product id suffix.
/// </summary>
public enum IAPItem {
	SuperPackBundle,
	NoAds,
	UnlockLevels,
	DoubledStars
}
