/*
 * Same shape as the Kongregate product record: Map reads an id, an identifier and an integer price
 * from JSON, and ToString formats them for logs.
 */
using System;
using DorvaDex.Data;

public class ServiceSteamProductData : ServiceData
{
    public ServiceSteamProductData()
    {

    }

    public ServiceSteamProductData(JSONObject json)
    {
        // This constructor fills every field at once through Map.
        Map(json);
    }

    public int id { get; set; }
    public string identifier { get; set; }
    public int price { get; set; }

    public override void Map(JSONObject json)
    {
        this.id = json.ToJSONInt("id");
        this.identifier = json.ToJSONString("identifier");
        this.price = json.ToJSONInt("price");
    }

    public override String ToString()
    {
        return String.Format("ServiceSteamProductData: ID:{0}, {1}, Price: {2}", this.id, this.identifier, this.price);
    }
}
