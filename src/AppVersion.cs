/// <summary>
/// Holds major, minor and build numbers and formats them with a two-digit minor, so 1, 5, 175
/// prints as 1.05v175.
/// </summary>
public class AppVersion
{
	//store the version info in simple C# variables 
	//so we can have easier access to them within C#

	public int Major;
	public int Minor;
	public int Build;

	//very basic constructor to init the version info
	public AppVersion(int major, int minor, int build)
	{
		Major = major;
		Minor = minor;
		Build = build;
	}

	public override string ToString()
	{
		return string.Format("{0}.{1:00}v{2}", Major, Minor, Build);
	}
}
