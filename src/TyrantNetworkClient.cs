/// <summary>
/// The combat client's settings shared with the player's options.
/// </summary>
public class TyrantNetworkClient
{
	/// <summary>
	/// Battle speed, a multiplier: the speed button cycles 1, 2, 4.
	/// </summary>
	public enum Speed
	{
		NORMAL = 1,
		ULTRA = 4,
	}
}
