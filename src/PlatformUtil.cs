using UnityEngine;

/// <summary>
/// Platform checks and hand-offs to the device.
/// </summary>
public static class PlatformUtil
{
	/// <summary>
	/// True for the desktop players (Windows, macOS, Linux), where purchases go through Steam.
	/// </summary>
	public static bool IsStandalone(RuntimePlatform platform)
	{
		return platform == RuntimePlatform.WindowsPlayer
			|| platform == RuntimePlatform.OSXPlayer
			|| platform == RuntimePlatform.LinuxPlayer;
	}

	public static void OpenWebLinkInBrowser(string url)
	{
		Application.OpenURL(url);
	}
}
