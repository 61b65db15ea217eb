/// <summary>
/// Names of the engine-level Messenger events: manager start-up progress, the screen load
/// sequence and the back key. Each value is the event name used as a literal elsewhere.
/// </summary>
public static class BaseMessageConstants
{
	public const string INIT_PROGRESS = "INIT_PROGRESS";
	public const string SCREEN_TRANSITION_OUT = "SCREEN_TRANSITION_OUT";
	public const string SCREEN_INITIALIZED = "SCREEN_INITIALIZED";
	public const string SCREEN_TRANSITION_IN = "SCREEN_TRANSITION_IN";
	public const string SCREEN_LOADED = "SCREEN_LOADED";
	public const string SCENE_READY = "SCENE_READY";
	public const string BACK_BUTTON_PRESSED = "BACK_BUTTON_PRESSED";
}
