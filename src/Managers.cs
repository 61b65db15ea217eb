using DorvaDex;
using Synodex;

/// <summary>
/// The game's managers, one static property each, all hosted on the BootLoader's "Managers"
/// object. AbstractManagers fills them in declaration order, these first and then the base class's
/// (WWW, GameTime, Popup, DataCache), and starts them stage by stage:
///   0 Popup, 1 DataCache (both set in the base class);
///   2 App, Analytics and Authentication, whose request fields and account the first message
///     needs;
///   3 Initialization, which sends "init";
///   4 Card, Tutorial and Items, which become Started when the init reply's data arrives;
///   5 Player, Deck, Combat and Assets, which read the init reply and the config data in Startup;
///   then all the others together, after every numbered stage.
/// IAP finds the platform's manager that the BootLoader scene places on the object.
/// </summary>
public class Managers : AbstractManagers
{
	[Manager(InitStageArg = 2)] public static AppManager App { get; private set; }
	[Manager(InitStageArg = 2)] public static AnalyticsManager Analytics { get; private set; }
	[Manager(InitStageArg = 2)] public static AuthenticationManager Authentication { get; private set; }

	[Manager(InitStageArg = 3)] public static InitializationManager Initialization { get; private set; }

	[Manager(InitStageArg = 4)] public static CardManager Card { get; private set; }
	[Manager(InitStageArg = 4)] public static TutorialManager Tutorial { get; private set; }
	[Manager(InitStageArg = 4)] public static ItemManager Items { get; private set; }

	[Manager(InitStageArg = 5)] public static PlayerManager Player { get; private set; }
	[Manager(InitStageArg = 5)] public static DeckManager Deck { get; private set; }
	[Manager(InitStageArg = 5)] public static CombatManager Combat { get; private set; }
	[Manager(InitStageArg = 5)] public static AssetBundleManager Assets { get; private set; }

	[Manager] public static ScreenManager Screen { get; private set; }
	[Manager] public static AudioManager Audio { get; private set; }
	[Manager] public static AchievementManager Achievement { get; private set; }
	[Manager] public static GuildManager Guild { get; private set; }
	[Manager] public static ComboManager Combo { get; private set; }
	[Manager] public static EventsManager Events { get; private set; }
	[Manager] public static ArenaManager Arena { get; private set; }
	[Manager] public static MissionManager Mission { get; private set; }
	[Manager] public static GuildWarManager GuildWar { get; private set; }
	[Manager] public static SpriteManager Sprite { get; private set; }
	[Manager] public static GuildSiegeManager GuildSiege { get; private set; }
	[Manager] public static StoreManager Store { get; private set; }
	[Manager] public static HeroTrainingManager HeroTraining { get; private set; }
	[Manager] public static SlotMachineManager SlotMachine { get; private set; }
	[Manager] public static SupersonicManager Supersonic { get; private set; }
	[Manager] public static LoginBonusManager LoginBonus { get; private set; }
	[Manager] public static ChallengeManager Challenge { get; private set; }
	[Manager] public static MailboxManager Mailbox { get; private set; }
	[Manager] public static PerformanceManager Performance { get; private set; }
	[Manager] public static NotificationManager Notification { get; private set; }
	[Manager] public static EffectsManager Effects { get; private set; }
	[Manager] public static ExperimentManager Experiment { get; private set; }
	[Manager] public static IAPManager IAP { get; private set; }
	[Manager] public static SteamManager Steam { get; private set; }
}
