/// <summary>
/// Version response; its base constructor already forwards the reported version for checking.
/// </summary>
public class GetVersionResponse : GameServiceResponse
{
	public GetVersionResponse (DorvaDex.Data.JSONObject json) : base (json) {}
}
