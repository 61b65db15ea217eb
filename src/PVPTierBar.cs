/*
 * Sets a PvP tier bar's plate, end-cap and trophy sprites from the tier's Image suffix and shows
 * the player's PvP level. Each of the four parts is optional and skipped when unassigned.
 */
using UnityEngine;
using TMPro;


public class PVPTierBar : MonoBehaviour
{
    public tk2dSlicedSprite FrontPlate;
    public tk2dSprite EndPlate;
    public tk2dSprite TrophyIcon;
    public TextMeshPro TierText;

    void Start () {
	
	}
	
	void Update () {
	
	}

    public void initialize(ServicePVPLevelData data, int pvpLevel)
    {
        // Platinum ranks swap the tier trophy for a crown, while the plates still use the tier
        // image.
        bool IsPlatinum = Managers.Arena.GetRankData(data.Id).IsPlatinum;
        if(FrontPlate != null)
        {
            FrontPlate.SetSprite("icon_tierPlate_" + data.Image);
        }
        if(EndPlate != null)
        {
            EndPlate.SetSprite("icon_tierPlateEnd_" + data.Image);
        }
        if(TrophyIcon != null)
        {
            if(IsPlatinum)
            {
                TrophyIcon.SetSprite("icon_crown_97_offset");
            }
            else
            {
                TrophyIcon.SetSprite("icon_tier_" + data.Image);
            }
        }

        if(TierText != null)
        {
            TierText.text = pvpLevel.ToString();
        }
    }
}
