using UnityEngine;
using Tether;

/// <summary>
/// The catalogue of ball skins sold in the store, and the one the player has picked (kept in
/// SettingsModel). Lives on an app-wide object that survives scene loads.
/// </summary>
public class CustomBallModel : MonoBehaviour
{
    [System.Serializable]
    public class BallItem : Inventory.InventoryItem
    {
        public Sprite sprite;
        public GameObject trailPrefab;          // follows the ball in game
        public GameObject tapFxPrefab;          // spawned on each tap in game
        public GameObject storeTrailPrefab;     // preview in the store
    }

    public static CustomBallModel Instance = null;

    public BallItem[] allBalls;
    public string defaultItemID = "ball0";      // free ball, owned from the start

    public string currentItemID
    {
        get { return SettingsModel.Instance.customBallName; }
    }

    void Awake()
    {
        // handle persistence
        if (Instance == null) {
            DontDestroyOnLoad(gameObject);
            Instance = this;
        }
        else if (Instance != this) {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        if (Instance != this) {
            return;
        }

        // The default ball is owned from the first run on.
        BallItem defaultBall = getItem(defaultItemID);
        if (defaultBall != null && Inventory.Instance != null && !Inventory.Instance.checkItemOwned(defaultBall.itemID)) {
            Inventory.Instance.grantItem(defaultBall);
            Inventory.Instance.save();
        }
    }

    void OnDestroy()
    {
        if (Instance == this) {
            Instance = null;
        }
    }

    public BallItem getItem(string itemID)
    {
        if (allBalls == null || itemID == null) {
            return null;
        }
        foreach (BallItem item in allBalls) {
            if (item != null && item.itemID == itemID) {
                return item;
            }
        }
        return null;
    }

    // The picked ball, or the default one when the pick is unknown or no longer owned.
    BallItem getCurrentItem()
    {
        BallItem item = getItem(currentItemID);
        if (item != null && Inventory.Instance != null && !Inventory.Instance.checkItemOwned(item.itemID)) {
            item = null;
        }
        if (item == null) {
            item = getItem(defaultItemID);
        }
        if (item == null && allBalls != null && allBalls.Length > 0) {
            item = allBalls[0];
        }
        return item;
    }

    public void customizeBall(ColorBall ball)
    {
        if (ball == null) {
            return;
        }
        BallItem item = getCurrentItem();
        if (item != null) {
            ball.customize(item);
        }
    }

    // Gives the default ball back (after the inventory is wiped) and makes it the active one.
    public void buyDefaultBall()
    {
        BallItem defaultBall = getItem(defaultItemID);
        if (defaultBall == null) {
            return;
        }

        if (Inventory.Instance != null) {
            if (!Inventory.Instance.checkItemOwned(defaultBall.itemID)) {
                Inventory.Instance.grantItem(defaultBall);
            }
            Inventory.Instance.save();
        }
        SettingsModel.Instance.setCustomBall(defaultBall.itemID);
    }
}
