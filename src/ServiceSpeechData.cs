using System.Collections.Generic;
using LanviMex.Data;
using DorvaDex.Data;

/// <summary>
/// Represents an individual behavior speech trigger for a commander speech script. Each prompt for each
/// behavior is made up of one or more of these speech lines, which have their own assorted properties 
/// describing how and when they should be displayed to users.
/// </summary>
public class ServiceSpeechData : ServiceData
{
    /// <summary>
    /// Constructs a new ServiceSpeechData.
    /// </summary>
    public ServiceSpeechData()
    {
    }

    /// <summary>
    /// Constructs and maps a new ServiceSpeechData to the provided JSON data.
    /// </summary>
/// <param name="json">The JSON data to map to this object..</param>
public ServiceSpeechData(JSONObject json)
{
    // Mapping runs during construction, so an instance built this way has Trigger, Lines and
    // DisplayQuest filled from the JSON. The parameterless constructor leaves them at their
    // defaults until Map is called.
    Map(json);
}

/// <summary>
/// Gets the string identifier of the speech prompt that this speech line belongs to.
/// </summary>
public string Trigger { get; private set; }

/// <summary>
/// Gets the text of this speech prompt, which may consist of one or more phrases, and may call for
/// the viewer to make a selection between multiple smaller phrases.
/// </summary>
public List<SpeechLine> Lines { get; set; }

/// <summary>
/// Gets whether or not this speech prompt should display a quest alongside it- if specified, the 
/// user will be able to choose a quest to complete that will lead to a commander friendship bonus,
/// and an automatic dismissal of the current speech prompt.
/// </summary>
public int DisplayQuest { get; private set; }

/// <summary>
/// Maps JSON data to this data object.
/// </summary>
/// <param name="json">JSON data to map to this object.</param>
public override void Map(JSONObject json)
{
    // Call the base first
    base.Map(json);

    // Store the requested data object
    var triggerJson = json.GetField("trigger");

    // Figure out the trigger for this speech prompt
    this.Trigger = triggerJson.ToJSONString("id");

    // Figure out which lines are available for this speech prompt
    this.Lines = json.ToJSONList<SpeechLine>("line");

    // Figure out if we should display a quest with this speech
    this.DisplayQuest = json.ToJSONInt("display_quest");
}
}
