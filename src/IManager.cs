using DorvaDex.Data;

/// <summary>
/// What AbstractManagers needs from every manager it hosts: PreInit right after the component is
/// found or added, Startup once its init stage is reached, Shutdown in reverse order, and every
/// API response in discovery order.
/// </summary>
public interface IManager
{
	TManagerStatus Status { get; }

	void PreInit();
	void Startup();
	void Shutdown();

	void OnAPIResponse(JSONObject json);
}
