// Stand-in for the ZPlayerPrefs plugin (encrypted PlayerPrefs): src only aliases the type, so it has no members.
public static class ZPlayerPrefs
{
}
