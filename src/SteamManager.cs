using UnityEngine;

/// <summary>
/// The Steam account the Steam store sells to. This build has no Steam client, so no one is
/// signed in: the id is empty and the language is Steam's default.
/// </summary>
[AddComponentMenu("Tyrant/Managers/Steam Manager")]
public class SteamManager : GameManager
{
	/// <summary>
	/// The signed-in user's 64-bit Steam id as text; empty when not signed in.
	/// </summary>
	public string SteamUserID
	{
		get { return string.Empty; }
	}

	/// <summary>
	/// The game language Steam reports (Steam's API names, e.g. "english").
	/// </summary>
	public string SteamLanguage
	{
		get { return "english"; }
	}

	public override void Startup()
	{
		_status = TManagerStatus.Started;
	}

	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}
}
