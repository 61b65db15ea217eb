/// <summary>
/// Shared values of the quest system.
/// </summary>
public static class Constants
{
	/// <summary>
	/// Flags kept as ints in PlayerPrefs.
	/// </summary>
	public const int Int_True = 1;
	public const int Int_False = 0;

	/// <summary>
	/// ServiceAchievementData.Status values by their meaning to the quest flow.
	/// </summary>
	public static class AchievementStatus
	{
		/// <summary>
		/// The goal is met and the reward waits to be claimed.
		/// </summary>
		public const int Finished = ServiceAchievementData.STATUS_READY;
	}

	/// <summary>
	/// A quest's "type", named by where its deep link takes the player; the values are the
	/// ServiceDeepLinkData.QUEST_TYPE_* values.
	/// </summary>
	public static class DeepLinkType
	{
		public const int Mission = ServiceDeepLinkData.QUEST_TYPE_MISSION;
		public const int PvP = ServiceDeepLinkData.QUEST_TYPE_PVP;
		public const int Rarity = ServiceDeepLinkData.QUEST_TYPE_UPGRADE;
		public const int Research = ServiceDeepLinkData.QUEST_TYPE_RESEARCH;
		public const int Activators = ServiceDeepLinkData.QUEST_TYPE_FUSION;
		public const int Tag = ServiceDeepLinkData.QUEST_TYPE_RECYCLE;
		public const int Plays = ServiceDeepLinkData.QUEST_TYPE_COMBO;
		public const int Kongregate = ServiceDeepLinkData.QUEST_TYPE_KONG;
		public const int BuyOrUpgradePack = ServiceDeepLinkData.QUEST_TYPE_STORE;
		public const int Battles = ServiceDeepLinkData.QUEST_TYPE_COMBAT;
		public const int MultiStepQuest = ServiceDeepLinkData.QUEST_TYPE_MULTIQUEST;
		public const int PvPWins = ServiceDeepLinkData.QUEST_TYPE_UPGRADE_HERO;
		public const int JoinGuild = ServiceDeepLinkData.QUEST_TYPE_GUILD;
		public const int Inventory = ServiceDeepLinkData.QUEST_TYPE_INVENTORY;
		public const int Challenge = ServiceDeepLinkData.QUEST_TYPE_CHALLENGE;
		public const int GuildWar = ServiceDeepLinkData.QUEST_TYPE_GUILD_WARS;
	}
}
