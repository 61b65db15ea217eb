/*
 * Base for the response classes: wraps the raw JSON as basic and request data, then passes the
 * reported version to the initialization manager when one exists. The parameterless constructor
 * leaves both properties null.
 */
using DorvaDex.Data;
using LanviMex.Data;

public class GameServiceResponse
{
	public GameServiceResponse () { }
	public GameServiceResponse (DorvaDex.Data.JSONObject json) 
	{ 
		Response = new ServiceBasicData(json); 
		Request = new ServiceRequestData (json); 

		if (Managers.Initialization != null)
		{
			Managers.Initialization.CheckVersion(Response.Version);
		}
	}
	
	public ServiceBasicData Response { get; set; }
	public ServiceRequestData Request { get; set; }
}
