/// <summary>
/// The screens ScreenManager can navigate to; TScreenNames gives each one its scene name.
/// None, Nil and Null are one value, the default: "no screen". ScreenManager starts with it in all
/// three of its fields, so PreviousScreen reads Null on the first screen after a fresh launch.
/// </summary>
public enum TScreen
{
	None = 0,
	Nil = None,
	Null = None,
	Intro,
	Home,
	EditDeck,
	Combat,
	Shop,
	PvP,
	Map,
	EventMap,
	Research,
	GuildWar,
	GuildSiege,
	HeroSquad,
	BurgerBoss,
	SpriteLoadingTest,
	LostConnection,
	Transition,
}
