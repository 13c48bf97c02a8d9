using UnityEngine;

/// <summary>
/// A row of store slots, filled left to right by the store.
/// </summary>
public class StoreItemRow : MonoBehaviour
{
    public StoreItemView[] slots;

    // Hides every slot; activateSlot shows the ones that get a ball.
    public void clear()
    {
        foreach (StoreItemView slot in slots) {
            if (slot != null) {
                slot.itemID = string.Empty;
                slot.gameObject.Deactivate();
            }
        }
    }

    public int maxItems()
    {
        return slots.Length;
    }

    public StoreItemView activateSlot(int index)
    {
        StoreItemView slot = slots[index];
        slot.gameObject.Activate();
        return slot;
    }
}
