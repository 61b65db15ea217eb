/// <summary>
/// A manager is Uninitialized until its Startup has finished its work, which may take several
/// frames; AbstractManagers polls for Started before the next init stage begins.
/// </summary>
public enum TManagerStatus
{
	Uninitialized,
	Started,
	Shutdown,
}
