/// <summary>
/// Told by its LevelItem when the item comes within range of the camera and when it leaves.
/// </summary>
public interface IRangeControl {
	void setInRange();
	void setOutOfRange();
}
