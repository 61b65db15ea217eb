/// <summary>
/// Developer shortcuts. All of them are off in a player build.
/// </summary>
public static class CheatUtil
{
	/// <summary>
	/// Would boot straight into the combat screen instead of the home screen.
	/// </summary>
	public static bool CombatDebugEnabled
	{
		get { return false; }
	}
}
