using TMPro;
using UnityEngine;

/// <summary>
/// The points the player has in an event, or the guild's points in a guild war or siege, with the
/// event's points icon.
/// </summary>
public class EventPointsDisplay : MonoBehaviour
{
    public AssetPrefab PointsIcon;
    public TextMeshPro PointsText;

    public void initialize(ServiceEventData eventData)
    {
        if (eventData.PointsAsset != null)
        {
            PointsIcon.LoadAsset(eventData.PointsAsset, "Prefabs/", "Prefabs/LoadWheel");
        }
        else
        {
            PointsIcon.LoadAsset("EventPointsIcon", 0, "Prefabs/", "Prefabs/LoadWheel");
        }

        bool guildEvent = eventData.Type == ServiceEventData.EVENT_TYPE_GUILD_WAR || eventData.Type == ServiceEventData.EVENT_TYPE_GUILD_SIEGE;
        PointsText.text = (guildEvent ? eventData.GuildPoints : eventData.Points).ToString();
    }
}
