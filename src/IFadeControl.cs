/// <summary>
/// Takes the alpha its LevelItem fades to.
/// </summary>
public interface IFadeControl {
	void setAlpha(float alpha);
}
