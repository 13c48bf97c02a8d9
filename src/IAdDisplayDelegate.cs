/// <summary>
/// Told about the ad lifecycle (forwarded from AdModel).
/// </summary>
public interface IAdDisplayDelegate {
	void adShown();
	void adRewarded(string currency, float amount);
	void adHidden();
	void adFailed();
}
