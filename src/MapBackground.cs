using UnityEngine;
using LanviMex.Data;

/// <summary>
/// The backdrop behind a campaign's island on the map, kept on into battle. The map crossfades
/// two of them while scrolling between campaigns.
/// </summary>
public class MapBackground : MonoBehaviour
{
    public tk2dSprite Background;

    private float _alpha = 1f;

    /// <summary>
    /// Values outside 0 to 1 are clamped, so the map can pass its crossfade ramp as it is.
    /// </summary>
    public float alpha
    {
        get { return _alpha; }
        set
        {
            _alpha = Mathf.Clamp(value, 0f, 1f);
            Background.color = new Color(1f, 1f, 1f, _alpha);
        }
    }

    public void Init(Campaign campaign)
    {
        Init(campaign.BackgroundImage, campaign.BundleID);
    }

    public void Init(string backgroundImage, int bundleID)
    {
        Managers.Sprite.LoadSprite(Background, backgroundImage, bundleID);
    }
}
