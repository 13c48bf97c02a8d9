/// <summary>
/// Base banner ad back end; does nothing. AdBannerControlMoPub is the real one, as
/// AdVideoControlMoPub is for videos.
/// </summary>
public class AdBannerControl {
	// AdModel (first commit) passes Default: the bottom centre.
	public enum Position {
		Default
	}

	public IAdDisplayDelegate displayDelegate;

	public virtual void show(Position pos) {
	}

	public virtual void hide() {
	}

	public virtual void release() {
	}

	public virtual void refresh() {
	}
}
