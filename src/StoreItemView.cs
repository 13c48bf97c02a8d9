using UnityEngine;
using UnityEngine.UI;
using Tether;

/// <summary>
/// One ball in the store: its sprite, a trail preview, the star cost while not owned, and a mark
/// while it is the active ball. The slot's button calls onTap.
/// </summary>
public class StoreItemView : MonoBehaviour
{
    public Image ballImage;
    public Text costLabel;
    public GameObject costParent;       // cost and star icon, shown while not owned
    public GameObject ownedMark;        // shown once owned
    public GameObject activeMark;       // shown while this is the active ball
    public Transform trailParent;       // the trail preview is spawned here (this transform if empty)

    // Empty until show; the store skips views whose itemID is empty.
    public string itemID = string.Empty;

    IStoreDelegate storeDelegate;
    bool owned;
    GameObject trailPrefab;
    GameObject trailInstance;

    public void show(IStoreDelegate del, string newItemID, Sprite sprite, bool isOwned, int cost, bool active, GameObject newTrailPrefab)
    {
        storeDelegate = del;
        itemID = newItemID;
        gameObject.name = newItemID;   // the slot goes by its ball's id

        if (ballImage != null) {
            ballImage.sprite = sprite;
        }
        if (costLabel != null) {
            costLabel.text = Formatter.commaSep(cost);
        }

        setOwned(isOwned);
        setActiveItem(active);
        setTrail(newTrailPrefab);
    }

    public void setPurchased()
    {
        setOwned(true);
    }

    public void setActiveItem(bool active)
    {
        if (activeMark != null) {
            activeMark.SetActive(active);
        }
    }

    // Button callback: buy the ball, or pick it once owned
    public void onTap()
    {
        if (storeDelegate == null || string.IsNullOrEmpty(itemID)) {
            return;
        }

        if (owned) {
            storeDelegate.requestSetActive(this);
        }
        else {
            storeDelegate.requestPurchaseItem(this);
        }
    }

    void setOwned(bool isOwned)
    {
        owned = isOwned;
        if (costParent != null) {
            costParent.SetActive(!owned);
        }
        if (ownedMark != null) {
            ownedMark.SetActive(owned);
        }
    }

    // A repeated show with the same prefab keeps the preview already spawned.
    void setTrail(GameObject newTrailPrefab)
    {
        if (newTrailPrefab == trailPrefab && (trailInstance != null || newTrailPrefab == null)) {
            return;
        }

        if (trailInstance != null) {
            Destroy(trailInstance);
            trailInstance = null;
        }

        trailPrefab = newTrailPrefab;
        if (trailPrefab != null) {
            trailInstance = Instantiate(trailPrefab);
            Transform t = trailInstance.transform;
            t.SetParent(trailParent != null ? trailParent : transform, false);
            t.localPosition = Vector3.zero;
        }
    }
}
