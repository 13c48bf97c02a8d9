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
	Position position = Position.Default;

	public override void show(Position pos) {
		if (created && pos != position) {
			// Moving the banner means a new one in the new place.
			MoPub.destroyBanner(adUnits[0]);
			created = false;
		}
		position = pos;
		if (!created) {
			MoPub.createBanner(adUnits[0], adPosition(pos));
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
		MoPub.createBanner(adUnits[0], adPosition(position));
		MoPub.showBanner(adUnits[0], wasVisible);
	}

	static MoPub.AdPosition adPosition(Position pos) {
		switch (pos) {
			case Position.Top:
				return MoPub.AdPosition.TopCenter;
			default:
				return MoPub.AdPosition.BottomCenter;
		}
	}
}
