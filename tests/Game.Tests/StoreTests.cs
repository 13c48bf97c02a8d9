/*
 * Tests the ball store scene and the real-money purchase flow. OpenStore gives a session its stars
 * and owned items before opening the store, so the scene shows them when built. Slot finds one
 * item view by its id. The purchase tests drive IAPController through UnityPurchasing. Approval is
 * switched on only around a purchase, and a finally block always switches it back, so otherwise
 * purchases are declined.
 */
using System.Collections.Generic;
using System.Linq;
using Tether;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class StoreTests
{
	/// <summary>
	/// Button order is by cost. The default ball0 comes first, ball4 costs 25, and ball10 costs
	/// 1,000.
	/// </summary>
	const string Sorted = "buttons: Back, ball0, ball4, ball2, ball7, ball1, ball5, ball9, ball3, ball8, ball6, ball11, ball10";

	/// <summary>A start on home with the given stars and owned balls, then `press Store`.</summary>
	static Play OpenStore(int stars, string owned = null, AppModel.Environment env = AppModel.Environment.Production)
	{
		Play play = new Play(env);
		// Stars and items are granted before the store opens, so its counters show them.
		Inventory.Instance.earn(Inventory.Currency.Stars, stars);
		if (owned != null) {
			Inventory.Instance.grantItem(new Inventory.InventoryItem { itemID = owned });
		}
		play.Do("wait 1.5\npress CloseTutorial\npress Store\nwait 1.5");
		return play;
	}

	static StoreItemView Slot(string id)
	{
		// Single throws unless exactly one view has the id.
		return Object.FindObjectsOfType<StoreItemView>().Single(v => v.itemID == id);
	}

	[Fact]
	public void ListsEveryBallByCostInRowsWithCounterAndBalance()
	{
		using (Play play = OpenStore(40)) {
			string shown = play.Show();
			Assert.Contains("scene: switchStoreScene", shown);
			// Only the default ball0 is owned at the start, so the counter reads 1 of 12.
			Assert.Contains("text OwnedCounter: 1 / 12", shown);
			Assert.Contains("text StarBalance: 40", shown);
			Assert.Contains(Sorted, shown);

			StoreController store = Object.FindObjectOfType<StoreController>();
			// The 12 balls are laid out in 4 rows, with an EndSpacer after the last row.
			Assert.Equal(4, store.scrollingParent.GetComponentsInChildren<StoreItemRow>().Length);
			Assert.Equal("EndSpacer", store.scrollingParent.GetChild(store.scrollingParent.childCount - 1).name);
			StoreItemView first = Slot("ball0");
			// An owned, active ball shows both marks and no price.
			Assert.True(first.ownedMark.activeSelf && first.activeMark.activeSelf && !first.costParent.activeSelf);
			StoreItemView dear = Slot("ball10");
			Assert.True(!dear.ownedMark.activeSelf && !dear.activeMark.activeSelf && dear.costParent.activeSelf);
			// Prices show a thousands separator.
			Assert.Equal("1,000", dear.costLabel.text);
			// ball8 carries a trail in its store slot.
			Assert.NotNull(Slot("ball8").GetComponentInChildren<TrailRenderer>());
			play.NoExceptions();
		}
	}

	[Fact]
	public void BuyingTakesTheStarsMarksTheBallOwnedAndActiveAndSaves()
	{
		using (Play play = OpenStore(100)) {
			// ball1 costs exactly 100, which leaves the balance at 0. A bought ball also becomes
			// the active one.
			string shown = play.Do("press ball1\nshow");
			Assert.Contains("text StarBalance: 0", shown);
			Assert.Contains("text OwnedCounter: 2 / 12", shown);
			Assert.Contains("dialogs: (none)", shown);
			StoreItemView bought = Slot("ball1");
			Assert.True(bought.ownedMark.activeSelf && bought.activeMark.activeSelf && !Slot("ball0").activeMark.activeSelf);
			// The purchase effect is spawned as a child of the bought slot.
			Transform fx = bought.transform.Find("PurchaseFX(Clone)");
			Assert.True(fx != null && fx.gameObject.activeSelf);

			// After a restart, the ball, the balance and the active ball all come back from
			// storage.
			play.Restart();
			Assert.True(Inventory.Instance.checkItemOwned("ball1"));
			Assert.Equal(0, Inventory.Instance.getCurrency(Inventory.Currency.Stars));
			Assert.Equal("ball1", SettingsModel.Instance.customBallName);
			play.NoExceptions();
		}
	}

	[Fact]
	public void ShortOfStarsShowsTheFailDialogAndChangesNothingButTheExactCostBuys()
	{
		// One star short of ball4's cost of 25.
		using (Play play = OpenStore(24)) {
			string shown = play.Do("press ball4\nshow");
			Assert.Contains("dialogs: PurchaseFailDialog", shown);
			Assert.Contains("text FailMessage: NOT ENOUGH STARS", shown);
			Assert.Contains("text StarBalance: 24", shown);
			Assert.Contains("text OwnedCounter: 1 / 12", shown);
			Assert.False(Inventory.Instance.checkItemOwned("ball4"));
			// The failed purchase leaves the default ball active.
			Assert.Equal("ball0", SettingsModel.Instance.customBallName);

			Assert.Contains("dialogs: (none)", play.Do("press CloseFail\nwait 1\nshow"));
			// One more star reaches the exact price, which is enough to buy.
			Inventory.Instance.earn(Inventory.Currency.Stars, 1);
			shown = play.Do("press ball4\nshow");
			Assert.Contains("text StarBalance: 0", shown);
			Assert.Contains("text OwnedCounter: 2 / 12", shown);
			play.NoExceptions();
		}
	}

	[Fact]
	public void ChoosingAnOwnedBallMakesItActiveAndTheNextRoundsBallWearsIt()
	{
		// ball8 is owned but there are no stars, so only an owned ball can be chosen.
		using (Play play = OpenStore(0, "ball8")) {
			play.Do("press ball8");
			Assert.Equal("ball8", SettingsModel.Instance.customBallName);
			Assert.True(Slot("ball8").activeMark.activeSelf && !Slot("ball0").activeMark.activeSelf);
			// An unowned ball is not picked: it asks to be bought (and fails for want of stars).
			Assert.Contains("dialogs: PurchaseFailDialog", play.Do("press ball4\nshow"));
			Assert.Equal("ball8", SettingsModel.Instance.customBallName);

			play.Do("press Back\nwait 1.5\npress Play\nwait 2");
			ColorBall ball = GameControllerColorSwitch.instance.activeMode.activeBall;
			// The next round's ball uses the chosen sprite and carries its trail as a child.
			Assert.Equal("ball8", ball.sprite.sprite.name);
			Assert.NotNull(ball.trail.GetComponent<TrailRenderer>());
			Assert.Same(ball.transform, ball.trail.transform.parent);
			play.NoExceptions();
		}
	}

	[Fact]
	public void ResetItemsGivesBackTheDefaultBallOnlyInSandboxAndBackReturnsHome()
	{
		// In sandbox the store has a ResetItems button, which asks for confirmation before
		// clearing.
		using (Play play = OpenStore(0, "ball3", AppModel.Environment.Sandbox)) {
			// ball3 is made active first, so the reset also has to give back ball0.
			play.Do("press ball3\npress ResetItems");
			Assert.Contains("dialogs: ResetItemsDialog", play.Show());
			string shown = play.Do("press ConfirmReset\nwait 1\nshow");
			Assert.Contains("dialogs: (none)", shown);
			Assert.Contains("text OwnedCounter: 1 / 12", shown);
			Assert.Equal(new List<string> { "ball0" }, Inventory.Instance.getOwnedItems());
			Assert.Equal("ball0", SettingsModel.Instance.customBallName);
			// ball3 is no longer owned, so its price shows again.
			Assert.True(Slot("ball0").activeMark.activeSelf && Slot("ball3").costParent.activeSelf);

			Assert.Contains("scene: switchHomeScene", play.Do("key escape\nwait 1.5\nshow"));
			play.Restart();
			// In production the store has no reset button.
			Assert.DoesNotContain("ResetItems", play.Do("wait 1.5\npress CloseTutorial\npress Store\nwait 1.5\nshow"));
			play.NoExceptions();
		}
	}

	[Fact]
	public void IAPDialogBuysThroughIAPControllerFailsUnpaidGrantsAnApprovedPurchaseAndRestores()
	{
		using (Play play = new Play()) {
			IAPController iap = IAPController.instance;
			// The home screen's NoAds button opens the IAP dialog, which lists every product and
			// Restore.
			play.Do("wait 1.5\npress CloseTutorial\npress NoAds\nwait 0.5");
			string screen = play.Show();
			Assert.Contains("dialogs: IAPDialog", screen);
			Assert.Contains("BuySuperPackBundle, BuyNoAds, BuyUnlockLevels, BuyDoubledStars, Restore", screen);
			// The dialog shows the controller's localized price string.
			Assert.Contains("text PriceNoAds: " + iap.GetLocalizedPriceString(IAPItem.NoAds) + "\n", screen);
			Assert.NotNull(iap.GetLocalizedPriceString(IAPItem.NoAds));

			// Without approval, the purchase fails and the dialog stays open with the failure
			// text.
			play.Do("press BuyNoAds\nwait 0.1");
			Assert.Contains("text IAPResult: PaymentDeclined", play.Show());
			Assert.False(iap.CheckOwned(IAPItem.NoAds));

			// The counts are taken first, so only records from this purchase are checked.
			int tenjin = Tenjin.Transactions.Count, revenue = Amplitude.Revenues.Count;
			UnityPurchasing.TestApprovePurchases(true);
			try {
				play.Do("press BuyNoAds\nwait 0.1");
			} finally {
				// Approval is always switched off again, even if the purchase step throws.
				UnityPurchasing.TestApprovePurchases(false);
			}
			Assert.Contains("dialogs: (none)", play.Show());
			Assert.Equal("OK", iap.GetFailureInfo());
			Assert.True(iap.CheckOwned(IAPItem.NoAds));
			Assert.True(AdModel.Instance.adsPaid);
			Assert.False(iap.CheckOwned(IAPItem.SuperPackBundle));
			// The approved purchase makes one Tenjin transaction and one Amplitude revenue at
			// 2.99.
			Assert.Single(Tenjin.Transactions.Skip(tenjin));
			Assert.Equal(2.99, Amplitude.Revenues.Skip(revenue).Single().price);

			play.Do("press NoAds\npress Restore\nwait 0.1");
			// Restore reports that it is not supported, shown in the same result text.
			Assert.Contains("text IAPResult: Purchase-restore system not supported", play.Show());

			play.Restart();
			// The no-ads state survives a restart.
			Assert.True(AdModel.Instance.adsPaid);
			play.NoExceptions();
		}
	}

	/// <summary>
	/// A minimal IStoreListener. Its only job is to catch the store controller, so a test can look
	/// up the Product that IAPController.OnPurchaseFailed needs.
	/// </summary>
	class Listener : IStoreListener
	{
		public IStoreController store;
		public void OnInitialized(IStoreController controller, IExtensionProvider extensions) { store = controller; }
		public void OnInitializeFailed(InitializationFailureReason error) { }
		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) { return PurchaseProcessingResult.Complete; }
		public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) { }
	}

	[Fact]
	public void ApprovedBundleGrantsItsThreeItemsAndADuplicateTransactionGrantsTheItem()
	{
		using (Play play = new Play()) {
			IAPController iap = IAPController.instance;
			UnityPurchasing.TestApprovePurchases(true);
			try {
				// The three callbacks are left null; the purchase completes during the short wait.
				iap.BuyProduct(IAPItem.SuperPackBundle, null, null, null);
				play.Do("wait 0.1");
			} finally {
				UnityPurchasing.TestApprovePurchases(false);
			}
			// The bundle grants its three items after the default ball, in this order.
			Assert.Equal(new List<string> { "ball0", "NoAds", "UnlockLevels", "DoubledStars" }, Inventory.Instance.getOwnedItems());
			Assert.True(iap.CheckOwned(IAPItem.SuperPackBundle));

			// The store says the item is already bought: it is granted again, and both callbacks run.
			Inventory.Instance.deleteAllItems();
			int failed = 0, duplicate = 0;
			// Without approval this purchase is declined, which already counts one failure.
			iap.BuyProduct(IAPItem.DoubledStars, null, () => failed++, () => duplicate++);
			play.Do("wait 0.1");
			string id = UnityPurchasing.PurchaseRequests.Last();
			Listener billing = new Listener();
			// The store is started with this listener, holding only the last requested product, to
			// get a Product object for that id.
			UnityPurchasing.Initialize(billing, ConfigurationBuilder.Instance(StandardPurchasingModule.Instance()).AddProduct(id, ProductType.NonConsumable));
			play.Do("wait 0.1");
			iap.OnPurchaseFailed(billing.store.products.WithID(id), PurchaseFailureReason.DuplicateTransaction);
			// The decline and the duplicate each count as a failure, giving 2. Only the duplicate
			// runs its own callback, giving 1.
			Assert.Equal((2, 1, "DuplicateTransaction"), (failed, duplicate, iap.GetFailureInfo()));
			Assert.True(iap.CheckOwned(IAPItem.DoubledStars));
			// The items were deleted before, so only the re-granted DoubledStars is owned.
			Assert.False(iap.CheckOwned(IAPItem.SuperPackBundle));
			play.NoExceptions();
		}
	}
}
