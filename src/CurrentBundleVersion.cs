using UnityEngine;

/// <summary>
/// The app's bundle version ("major.minor[.patch]", Application.version); bucket names carry
/// major and minor.
/// </summary>
public static class CurrentBundleVersion
{
	public static readonly string version = Application.version;
	public static readonly int major = Part(0);
	public static readonly int minor = Part(1);

	/// <summary>
	/// The numeric part at index, 0 when it is missing or not a number.
	/// </summary>
	private static int Part(int index)
	{
		string[] parts = (version ?? string.Empty).Split('.');
		int value;
		if (index < parts.Length && int.TryParse(parts[index], out value))
			return value;
		return 0;
	}
}
