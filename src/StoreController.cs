/*
 * Runs the ball store screen. prepareView builds rows of item slots from the ball catalog sorted
 * by cost, marks owned and active balls, and fills in the owned / total counter and the star
 * balance. Slots call back through requestPurchaseItem and requestSetActive. A purchase pays in
 * stars through Inventory, makes the ball active, plays an effect, updates the counters and saves.
 * A reset deletes all items, restores the default ball and recounts every slot with updateViews.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Tether;
using AOT;

public class StoreController : MonoBehaviour, IStoreDelegate
{

    public Text starBalance;
    public Text totalCounter;
    public Transform scrollingParent;
    public Transform[] endSpacers;
	public StoreConfirmDialog purchaseFailDialog;
	public AlertDialog deleteDialog;

	private StoreItemView activeBall;
    private StoreItemView activeView;
    /// <summary>
    /// The pending purchase's slot and item; confirmPurchaseItem reads them, so it must not run
    /// before requestPurchaseItem has set them.
    /// </summary>
    private StoreItemView viewToConfirm;
    private CustomBallModel.BallItem itemToConfirm;
    private PrefabPool prefabPool;
    public GameObject purchaseFX;
    public GameObject unitRowPrefab;
    public GameObject[] debugFeatureParents;

    /// <summary>
    /// Balls shown and how many of them are owned, shown by updateCounters as "owned / total".
    /// </summary>
    int totalCount = 0;
    int doneCount = 0;

    private void Awake()
    {
        prefabPool = new PrefabPool(transform);
        // One purchase effect instance is created up front in the pool under this object.
        prefabPool.warmup(purchaseFX,1);
    }

    void Start()
    {
		TransitionView.HideBlocker();

		prepareView();
    }

	void Update()
	{
		//for Android back button
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			exit();
		}
	}

    void prepareView()
    {
        totalCounter.text = string.Empty;
        totalCount = 0;
        doneCount = 0;

        int remainUnits = 0;
        int totalIndex = 0;
        StoreItemRow currentRow = null;

        //sort balls
        int count = CustomBallModel.Instance.allBalls.Length;
        List<CustomBallModel.BallItem> sortedBalls = new List<CustomBallModel.BallItem>(count);
        for(int i = 0; i < count; i++)
        {
            sortedBalls.Add(CustomBallModel.Instance.allBalls[i]);
        }
        // List.Sort is not stable, so balls of equal cost may appear in any order among
        // themselves.
        sortedBalls.Sort(CompareBalls);

        for (int i = 0; i < count; i++)
        {
			CustomBallModel.BallItem ball = sortedBalls[i];

            totalCount++;

            // With rows of 3 slots and 7 balls, three rows are made and the last has one slot
            // filled; totalIndex restarts at 0 on each new row.
            if (remainUnits <= 0)
            {
                //we have a new row, re-grab the slots and count
                totalIndex = 0;
                GameObject newRow = GameObject.Instantiate<GameObject>(unitRowPrefab);
                Transform rowT = newRow.transform;
                rowT.SetParent(scrollingParent, false);
                currentRow = newRow.GetComponent<StoreItemRow>();
                currentRow.clear();
                remainUnits = currentRow.maxItems();
			}
			StoreItemView itemView = currentRow.activateSlot(totalIndex);

            totalIndex++;
            remainUnits--;

			bool isOwned = Inventory.Instance.checkItemOwned(ball.itemID);
            if (isOwned)
            {
                doneCount++;
            }
            
			// The slot of the current ball becomes activeView, so a later selection can turn its
			// highlight off.
			bool isActive = (ball.itemID.Equals(CustomBallModel.Instance.currentItemID));
			itemView.show(this, ball.itemID, ball.sprite, isOwned, ball.cost, isActive, ball.storeTrailPrefab);
            if (isActive)
            {
                activeView = itemView;
            }
        }

        updateCounters();
        
        // Spacers are moved after the newly added rows so they stay at the end of the list.
        foreach(Transform spacerT in endSpacers)
        {
            spacerT.SetAsLastSibling();
        }

        scrollingParent.localPosition = Vector3.zero;
        SettingsModel.Instance.enableDebugFeatures(debugFeatureParents);
    }

    //sorting function for store
    public static int CompareBalls(CustomBallModel.BallItem lhs, CustomBallModel.BallItem rhs)
    {
        // The same reference is equal at once; otherwise the sign of the cost difference is
        // returned, e.g. costs 50 and 200 give -1.
        if ((object)lhs == (object)rhs)
            return 0;
        
        int result = lhs.cost - rhs.cost;
        if (result != 0)
        {
            if (result < 0)
                return -1;
            if (result > 0)
                return 1;
        }
        return 0;
    }


    void updateCounters()
    {
        totalCounter.text = string.Format("{0} / {1}", Formatter.commaSep(doneCount), Formatter.commaSep(totalCount));

        starBalance.text = Formatter.commaSep(Inventory.Instance.getCurrency(Inventory.Currency.Stars));
    }

    void updateViews()
    {
		totalCount = 0;
        doneCount = 0;
        // Reuses the slots built by prepareView; a slot with no item ID, or with an ID the catalog
        // does not know, is skipped and not counted.
        StoreItemView[] items = scrollingParent.GetComponentsInChildren<StoreItemView>();
        foreach (StoreItemView view in items)
        {
            if (view.itemID == string.Empty)
                continue;
            CustomBallModel.BallItem ball = CustomBallModel.Instance.getItem(view.itemID);
            if (ball == null)
                continue;
            
            totalCount++;

			bool isOwned = Inventory.Instance.checkItemOwned(ball.itemID);
            if (isOwned)
            {
                doneCount++;
            }

			bool isActive = (ball.itemID == CustomBallModel.Instance.currentItemID);
			view.show(this, ball.itemID, ball.sprite, isOwned, ball.cost, isActive, ball.storeTrailPrefab);
            if (isActive)
            {
                // activeView changes only when a slot matches the current ball.
                activeView = view;
            }
        }

        updateCounters();
    }

    public void requestPurchaseItem(StoreItemView fromView)
    {
		CustomBallModel.BallItem ball = CustomBallModel.Instance.getItem(fromView.itemID);
        if (ball == null)
        {
            Debug.LogFormat("Failed to find ball item to purchase {0}", fromView.itemID);
            return;
        }

		MasterAudioModel.playButtonTap();

        itemToConfirm = ball;
        viewToConfirm = fromView;

        // There is no confirmation step; the purchase is tried straight away.
        confirmPurchaseItem();
    }

    public void confirmPurchaseItem()
    {
        //try to buy it now
        if (Inventory.Instance.buyItem(itemToConfirm, Inventory.Currency.Stars))
        {
            //analytics track real store purchase
            Analytics.track("StorePurchaseSuccess", generateAnalyticsParams(itemToConfirm), Analytics.AnalyticsLevel.Minimal);

            //set owned
            viewToConfirm.setPurchased();
            //set active
            setActiveItem(viewToConfirm);

            //spawn a happy fx at the item view position
            GameObject fx = prefabPool.getInstance(purchaseFX);
            Transform t = fx.transform;
            t.transform.SetParent(viewToConfirm.transform, false);
            t.transform.localPosition = Vector3.zero;

            // doneCount is raised directly here rather than recounted with updateViews.
            doneCount++;
            updateCounters();

            saveData();
        }
        else
        {
            //show fail message
            purchaseFailDialog.showFailed(StoreConfirmDialog.FailReason.StarFail);
            //analytics track event
            Analytics.track("StorePurchaseFail", generateAnalyticsParams(itemToConfirm), Analytics.AnalyticsLevel.Minimal);
        }
    }

    public void requestSetActive(StoreItemView fromView)
    {
        // An item that is not owned cannot be selected; the tap is ignored.
        if (!Inventory.Instance.checkItemOwned(fromView.itemID))
        {
            return;
        }

        setActiveItem(fromView);
    }

    /// <summary>
    /// Stores the choice in settings, then moves the highlight from the previous slot to this one.
    /// </summary>
    void setActiveItem(StoreItemView view)
    {
		MasterAudioModel.playButtonTap();
        SettingsModel.Instance.setCustomBall(view.itemID);

        // activeView is null when no slot matched the current ball.
        if (activeView != null)
        {
            activeView.setActiveItem(false);
        }

        activeView = view;
        activeView.setActiveItem(true);
    }

	public void exit()
	{
		MasterAudioModel.playButtonTap();
		TransitionView.LoadScene(AppModel.HomeScene);
	}

	public void requestResetItems()
	{
		deleteDialog.gameObject.Activate();
		deleteDialog.show();
	}

	public void confirmResetItems()
	{
		// The default ball is given back only after everything is deleted, and updateViews then
		// recounts ownership and the active slot.
		Inventory.Instance.deleteAllItems();

		//auto select default item
		CustomBallModel.Instance.buyDefaultBall();

		deleteDialog.hide();

		//update view
		updateViews();
	}

    void saveData()
    {
		//no need to force save on non-critical progress
		if (Inventory.Instance != null)
			Inventory.Instance.save();
		if (ProgressModel.Instance != null)
			ProgressModel.Instance.save();
		if (AchieveStats.Instance != null)
			AchieveStats.Instance.save();
    }

    /// <summary>
    /// Values come from the pending purchase. The balance is read after buyItem, so after a success
    /// the cost has already been taken off.
    /// </summary>
    Dictionary<string, object> generateAnalyticsParams( Inventory.InventoryItem item)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();

        parameters.Add("item", itemToConfirm.itemID);
        parameters.Add("cost", itemToConfirm.cost);
        parameters.Add("balance", Inventory.Instance.getCurrency(Inventory.Currency.Stars));
        parameters.Add("owned", Inventory.Instance.getOwnedItems());

        return parameters;
    }

}
