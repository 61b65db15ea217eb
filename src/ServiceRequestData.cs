/*
 * Maps a service request payload from JSON: a message, user ID and password as strings, and a set
 * ID.
 */
using DorvaDex.Data;

public class ServiceRequestData : ServiceData
{

    public ServiceRequestData()
        : base()
    {
    }

    public ServiceRequestData(JSONObject json)
        : base()
    {
        Map(json);
    }

    public string Message
    {
        get;
        set;
    }

    public string UserID
    {
        get;
        set;
    }

    public string Password
    {
        get;
        set;
    }

    public int SetID
    {
        get;
        set;
    }

    public override void Map(JSONObject json)
    {
        base.Map(json);

        Message = json.ToJSONString("message");

        UserID = json.ToJSONString("user_id");

        Password = json.ToJSONString("password");

        // The set ID key contains a space, so it must match the server's key exactly.
        SetID = json.ToJSONInt("set id");
    }
}
