/*
 * Json.NET item entry in which the quantity, number and amount keys all set Number.
 */
using Newtonsoft.Json;

public class ServiceUserItemData
{
	public ServiceUserItemData()
	{

	}

    [JsonProperty("id")]
    public int ItemID { get; set; }

    [JsonProperty("quantity")]
    public int Number { get; set; }

    /// <summary>
    /// When several of these keys are present, the one read last overwrites Number.
    /// </summary>
    [JsonProperty("number")]
    private int _Number { set { Number = value; } }

    [JsonProperty("amount")]
    private int _Amount { set { Number = value; } }

    /// <summary>
    /// Stays 999 when the order key is absent.
    /// </summary>
    [JsonProperty("order")]
    public int Order = 999;

}
