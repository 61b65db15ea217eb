/*
 * Builds NewComboStats from the optional "new_combo_stats" object; without that field the property
 * stays null, so callers must check it.
 */
using DorvaDex.Data;
using LanviMex.Utils;

public class CompleteResearchResponse : GameServiceResponse
{
	public CompleteResearchResponse (JSONObject json) : base (json)
	{
		if(json.HasField ("new_combo_stats")) 
		{
			this.NewComboStats = new ServiceCardStatsData(json.GetField ("new_combo_stats"));
		}
	}
	
	public ServiceCardStatsData NewComboStats { get; set; }
}
