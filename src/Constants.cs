/// <summary>
/// Maths constants.
/// </summary>
public static class Constants {
	public const float Deg2Rad = (float)(System.Math.PI / 180.0);
	public const float Rad2Deg = (float)(180.0 / System.Math.PI);
}
