/*
 * Holds experiment variables sent by the server as strings and answers typed lookups with
 * caller-supplied defaults. OnAPIResponse replaces the whole set whenever a response carries a
 * "variables" field; responses without it keep the previous values.
 */
using System.Collections.Generic;
using UnityEngine;
using DorvaDex.Data;

public class ExperimentManager : GameManager
{
	private Dictionary<string, string> variables;
	
	public ExperimentManager()
	{
		variables = new Dictionary<string, string>();
	}
	
	public override void Startup()
	{
		_status = TManagerStatus.Started;
	}
	
	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}
	
	public override void OnAPIResponse(JSONObject response)
	{
		if(response.HasField("variables"))
		{
			variables.Clear();
			JSONObject variablesJson = response.GetField("variables");
			foreach(JSONObject var in variablesJson.list)
			{
				variables.Add(var.Key, var.StringValue);
				Debug.Log("Experiment variable: " + var.Key + "=" + var);
			}
		}
	}
	
	public string getVariableString(string key, string def = null)
	{
		return variables.ContainsKey(key) ? variables[key] : def;
	}
	
	/// <summary>
	/// Falls back to def when the key is missing, empty or not a whole number: "42" gives 42, while
	/// "abc" gives def. The reset after TryParse is needed because a failed parse writes 0 into
	/// intResult.
	/// </summary>
	public int getVariableInt(string key, int def = 0)
	{
		string strResult = getVariableString(key);
		int intResult = def;
		if(!string.IsNullOrEmpty(strResult)) {
			if(!int.TryParse(strResult, out intResult))
				intResult = def;
		}
		
		return intResult;
	}
}
