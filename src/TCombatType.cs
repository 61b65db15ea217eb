/// <summary>
/// The kinds of battle, one a start message: a campaign mission, a PvP (hunting) battle, a
/// practice battle, a challenge, a guild war fight and a guild siege fight.
/// </summary>
public enum TCombatType
{
	Mission,
	PvP,
	Practice,
	Challenge,
	GuildWar,
	GuildSiege,
}
