/// <summary>
/// The phases of a guild siege event in timeline order, as GuildSiegeManager.GetSiegePhase reads
/// them from the event's end times. None means there is no siege event.
/// </summary>
public enum TSiegePhase
{
	None,
	OptIn,
	Matchmaking,
	Prep,
	Battle,
	Scoring,
	Ended,
	Over,
}
