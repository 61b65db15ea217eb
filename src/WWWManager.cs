/// <summary>
/// Holds the place of the web request manager among the managers; requests go through
/// SynapseServer, so it has nothing to do but start.
/// </summary>
public class WWWManager : GameManager
{
	public override void Startup()
	{
		_status = TManagerStatus.Started;
	}

	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}
}
