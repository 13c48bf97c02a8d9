/// <summary>
/// Re-applies its colour from ColorModel, for example after the palette changed.
/// </summary>
public interface IColorControl {
	void updateColor();
}
