/*
 * Turns a service reply's common header into typed properties. Map runs the base mapping, then
 * reads the timestamp, version, result flag and message list, and ResultMessage builds one display
 * string from that list.
 */
using System;
using DorvaDex.Data;
using Newtonsoft.Json;
using System.Collections.Generic;
using LanviMex.Utils;

/// <summary>
/// Programmer friendly version of the JSONObject
/// </summary>

public class ServiceBasicData : ServiceData
{
	public ServiceBasicData() : base()
	{
	}

	public ServiceBasicData(JSONObject json)
	{
		Map(json);
	}

    public string TimeStamp { get; set; }

	public string Version { get; set; }

	public bool Result { get; set; }
    public List<string> ResultMessages { get; set; }

	public override void Map(JSONObject json)
	{
		base.Map(json);

        TimeStamp = json.ToJSONString("time", String.Empty);

        Version = json.ToJSONString("version", String.Empty);

		// A reply with no "result" field counts as a success.
		Result = json.ToJSONBool("result", true);

        ResultMessages = json.ToJSONStringList("result_message");

                // This check runs after Version is read, so when the field is present the marker
                // text replaces whatever "version" held.
                if(json.HasField("invalid_credentials"))
                        {
                                Version = "INVALID CREDENTIALS";
                        }

	}

    public string ResultMessage
    {
        get
        {
            if (ResultMessages == null || ResultMessages.Count == 0) return String.Empty;

            string message = string.Empty;

            // Exactly two entries form a pair: the key is "Strings/" plus the second entry, and
            // the first entry is the fallback argument. Any other count is joined with no
            // separator, so ["a","b","c"] gives "abc" and a single entry is returned as it is.
            if (ResultMessages.Count == 2)
            {
                return LocalizationUtil.getLocalizedString("Strings/" + ResultMessages[1], ResultMessages[0]);
            }
            else
            {
                foreach (string part in ResultMessages)
                {
                    message += part;
                }
            }

            return message;
        }
    }
}
