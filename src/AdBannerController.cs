using Tether;

/// <summary>
/// Takes the banner away while a full-screen ad plays, and brings it back afterwards.
/// </summary>
public static class AdBannerController {
	public static void disableBanner() {
		AdModel.Instance.hideBanner();
	}

	public static void enableBanner() {
		AdModel.Instance.showBanner();
	}
}
