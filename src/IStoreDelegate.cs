/// <summary>
/// Receives the taps of the store's item views: an item not owned yet asks to be bought, an owned
/// item asks to become the active ball.
/// </summary>
public interface IStoreDelegate
{
    void requestPurchaseItem(StoreItemView fromView);
    void requestSetActive(StoreItemView fromView);
}
