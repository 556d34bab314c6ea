/*
 * Formats Application.version followed by a fixed build number in parentheses.
 */
using UnityEngine;

public static class GameVersion
{
    public const int androidBundleVersion = 38;

	public static string GetVersion ()
	{
		string version = string.Empty;
		version = string.Format ("{0} ({1})", Application.version, 6);
		return version;
	}
}
