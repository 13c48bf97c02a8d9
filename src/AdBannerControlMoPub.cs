/// <summary>
/// The MoPub banner back end. The banner plugins are loaded for adUnits at start
/// (AdModelMoPub.init); the banner is created on its first show and destroyed on release.
/// </summary>
public class AdBannerControlMoPub : AdBannerControl {
	public static string[] adUnits = {
		"YOUR_BANNER_AD_UNIT_ID",
	};

	bool created;
	bool visible;

	public override void show(Position pos) {
		if (!created) {
			MoPub.createBanner(adUnits[0], MoPub.AdPosition.BottomCenter);
			created = true;
		}
		if (visible) {
			return;
		}
		MoPub.showBanner(adUnits[0], true);
		visible = true;
		if (displayDelegate != null) {
			displayDelegate.adShown();
		}
	}

	public override void hide() {
		if (!created || !visible) {
			return;
		}
		MoPub.showBanner(adUnits[0], false);
		visible = false;
		if (displayDelegate != null) {
			displayDelegate.adHidden();
		}
	}

	public override void release() {
		if (created) {
			MoPub.destroyBanner(adUnits[0]);
		}
		created = false;
		visible = false;
	}

	// A fresh banner in the same place, shown if the old one was.
	public override void refresh() {
		if (!created) {
			return;
		}
		bool wasVisible = visible;
		MoPub.destroyBanner(adUnits[0]);
		MoPub.createBanner(adUnits[0], MoPub.AdPosition.BottomCenter);
		MoPub.showBanner(adUnits[0], wasVisible);
	}
}
