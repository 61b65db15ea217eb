using TMPro;
using UnityEngine;

/// <summary>
/// Event points won, as a prize in the reward list: "+points" with the event's points icon.
/// </summary>
public class EventPointsView : MonoBehaviour
{
    public AssetPrefab PointsIcon;
    public TextMeshPro PointsText;

    public ServiceEventData model { get; private set; }

    public void initialize(ServiceEventData eventData, int points)
    {
        model = eventData;
        PointsText.text = "+" + points;
        if (model.PointsAsset != null)
        {
            PointsIcon.LoadAsset(model.PointsAsset, "Prefabs/", "Prefabs/LoadWheel");
        }
        else
        {
            PointsIcon.LoadAsset("EventPointsIcon", 0, "Prefabs/", "Prefabs/LoadWheel");
        }
    }
}
