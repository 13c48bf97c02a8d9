using UnityEngine;
using UnityEngine.UI;
using Tether;

/// <summary>
/// The ball store scene and its prefabs (the row of item slots, the purchase effect), and the
/// ball catalogue that the app-wide CustomBallModel holds.
/// </summary>
public static partial class SceneBuilders {
	static GameObject storeRowPrefab;
	static GameObject purchaseFxPrefab;

	/// <summary>
	/// The balls sold in the store, in catalogue order (the store sorts them by cost). ball0 is the
	/// free default; the dearer balls bring a trail. Art is a blank sprite named after the ball.
	/// </summary>
	public static void BuildBallCatalog(CustomBallModel model) {
		int[] costs = { 0, 100, 50, 250, 25, 150, 500, 75, 300, 200, 1000, 750 };
		GameObject trail = EngineLoop.NewPrefab("BallTrail");
		trail.AddComponent<TrailRenderer>();

		model.defaultItemID = "ball0";
		model.allBalls = new CustomBallModel.BallItem[costs.Length];
		for (int i = 0; i < costs.Length; i++) {
			CustomBallModel.BallItem ball = new CustomBallModel.BallItem();
			ball.itemID = "ball" + i;
			ball.cost = costs[i];
			ball.sprite = new Sprite();
			ball.sprite.name = ball.itemID;
			if (ball.cost >= 300) {
				ball.trailPrefab = trail;
				ball.storeTrailPrefab = trail;
			}
			model.allBalls[i] = ball;
		}
	}

	static void BuildStore() {
		UiKit.MainCamera(new Vector3(0, 0, -10));
		GameObject canvas = UiKit.Canvas("Canvas");
		Transform root = canvas.transform;
		StoreController store = new GameObject("StoreController").AddComponent<StoreController>();
		store.unitRowPrefab = StoreRowPrefab();
		store.purchaseFX = PurchaseFxPrefab();

		UiKit.Button(root, "Back", -420, 850, store.exit, 160, 160);
		store.totalCounter = UiKit.Label(root, "OwnedCounter", "", -270, 720, 400);
		store.starBalance = UiKit.Label(root, "StarBalance", "", 270, 720, 400);

		ScrollRect scroll = UiKit.Node(root, "Scroll", 0, -80, 1080, 1400).AddComponent<ScrollRect>();
		GameObject list = UiKit.Node(scroll.transform, "Balls", 0, 0, 1080, 1400);
		list.AddComponent<VerticalLayoutGroup>();
		scroll.content = (RectTransform)list.transform;
		store.scrollingParent = list.transform;
		store.endSpacers = new Transform[] { UiKit.Node(list.transform, "EndSpacer", 0, 0, 1080, 200).transform };

		store.purchaseFailDialog = UiKit.Dialog<StoreConfirmDialog>(root, "PurchaseFailDialog");
		Transform fail = store.purchaseFailDialog.dialogTransform;
		store.purchaseFailDialog.message = UiKit.Label(fail, "FailMessage", "", 0, 200);
		UiKit.Button(fail, "CloseFail", 0, -400, store.purchaseFailDialog.close);

		store.deleteDialog = UiKit.Dialog<AlertDialog>(root, "ResetItemsDialog");
		Transform reset = store.deleteDialog.dialogTransform;
		UiKit.Button(reset, "ConfirmReset", -220, -400, store.confirmResetItems);
		UiKit.Button(reset, "CancelReset", 220, -400, () => { MasterAudioModel.playButtonTap(); store.deleteDialog.hide(); });

		// Debug features: the reset wipes every owned item (IAP unlocks too), so only the Sandbox flavour shows it.
		GameObject debug = UiKit.Node(root, "DebugFeatures");
		UiKit.Button(debug.transform, "ResetItems", 360, 850, store.requestResetItems, 300);
		store.debugFeatureParents = new GameObject[] { debug };
	}

	/// <summary>A row of three slots; each slot is a StoreItemView whose button calls onTap.</summary>
	static GameObject StoreRowPrefab() {
		if (storeRowPrefab != null) {
			return storeRowPrefab;
		}
		storeRowPrefab = EngineLoop.NewPrefab("StoreItemRow", typeof(RectTransform));
		((RectTransform)storeRowPrefab.transform).sizeDelta = new Vector2(1080, 340);
		StoreItemView[] slots = new StoreItemView[3];
		for (int i = 0; i < slots.Length; i++) {
			GameObject slot = UiKit.Node(storeRowPrefab.transform, "Slot" + i, (i - 1) * 340, 0, 300, 300);
			GameObject cost = UiKit.Node(slot.transform, "CostParent", 0, -110, 300, 80);
			Text costLabel = UiKit.Label(cost.transform, "Cost", "", 0, 0, 300, 80);
			GameObject owned = UiKit.Label(slot.transform, "Owned", "OWNED", 0, -110, 300, 80).gameObject;
			GameObject active = UiKit.Label(slot.transform, "Active", "ACTIVE", 0, 110, 300, 80).gameObject;

			StoreItemView view = slot.AddComponent<StoreItemView>();
			view.ballImage = slot.AddComponent<Image>();
			view.costLabel = costLabel;
			view.costParent = cost;
			view.ownedMark = owned;
			view.activeMark = active;
			slot.AddComponent<Button>().onClick.AddListener(view.onTap);
			slots[i] = view;
		}
		storeRowPrefab.AddComponent<HorizontalLayoutGroup>();
		storeRowPrefab.AddComponent<StoreItemRow>().slots = slots;
		return storeRowPrefab;
	}

	/// <summary>The effect shown on a ball just bought; it hands itself back to the pool after a second.</summary>
	static GameObject PurchaseFxPrefab() {
		if (purchaseFxPrefab != null) {
			return purchaseFxPrefab;
		}
		purchaseFxPrefab = EngineLoop.NewPrefab("PurchaseFX", typeof(RectTransform));
		purchaseFxPrefab.AddComponent<DisableFuse>().fuseTime = 1f;
		return purchaseFxPrefab;
	}
}
