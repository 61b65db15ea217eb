/*
 * Fills a campaign title frame. With a mission ID the title reads "campaign-mission: commander
 * name". Without one it reads "Ch.N: campaign name", and the layout shrinks toward the rendered
 * text width. Frame and decoration sprites are picked from the campaign's frame image. Init relies
 * on the size limits that Start records, so it must run after Start.
 */
using UnityEngine;
using LanviMex.Data;
using LanviMex.Utils;
using TMPro;

public class CampaignTitleFrame : MonoBehaviour
{
	public tk2dUILayout Layout;
	public tk2dSlicedSprite Panel;
	public TextMeshPro Title;
	public tk2dSprite LeftDecoration;
	public tk2dSprite RightDecoration;
	
	private float maxWidth;
	private float maxHeight;
	
	
	public Vector2 dimensions { get; private set; }
	public int CampaignID { get; private set; }
	
	private void Start()
	{
		dimensions = Panel.dimensions;		
		// The full layout bounds are kept as the limits that Init shrinks from.
		maxWidth = Layout.bMax.x;
		maxHeight = -Layout.bMin.y;
	}
	
	public void Init(Campaign campaign, int missionID = 0)
	{
		CampaignID = campaign.ID;
		
		// not really using zero index anywhere but the card data which comes direct off the server
		// quick and dirty +1 here to display to user
		int campaignIndex = Managers.Mission.GetCampaigns().IndexOf(campaign)+1;
		// The commander comes from the given mission, or else from the campaign's first mission.
		int commanderID = missionID > 0 ? Managers.Mission.GetMission(missionID).CommanderID : Managers.Mission.CampaignMissions(campaign.ID)[0].CommanderID;
		Card commander = Managers.Card.GetCardByID(commanderID);
		
		if (missionID > 0)
		{
			// Mission numbers are one-based positions within the campaign's mission list.
			int missionIndex = Managers.Mission.CampaignMissions(campaign.ID).IndexOf(Managers.Mission.GetMission(missionID))+1;
			Title.text = campaignIndex+"-"+missionIndex+": "+commander.Name;
		}
		else
		{
			Title.text = "Ch."+campaignIndex+": "+campaign.Name;
			// Forces TextMeshPro to lay out the new text now, so the line count and line lengths
			// read below match it.
			Title.ForceMeshUpdate();

			// this makes the frame wrap (resize) around the text, to a point
			float marginWidth = Title.textContainer.width- Title.textContainer.margins.x*2 - Title.textContainer.margins.z*2;
			float textWidth = (Title.textInfo.lineCount == 1) ? Title.textInfo.lineInfo[0].length : Mathf.Max(Title.textInfo.lineInfo[0].length,Title.textInfo.lineInfo[1].length);
			// Shrinks the width by the unused text space, with a floor of 7.5. For example, a max
			// of 12, a text area of 10 and text 6 wide give a target of 8.
			float targetWidth = maxWidth - Mathf.Max(0, marginWidth - textWidth);
			targetWidth = Mathf.Max(targetWidth, 7.5f);
			float xMin = (Layout.bMax.x - targetWidth) * 0.5f;
			float xMax = (targetWidth - Layout.bMax.x) * 0.5f;
			
			// A one-line title raises the bottom edge by 0.4 so the frame fits closer.
			float adjustedBottom = (Title.textInfo.lineCount == 1) ? maxHeight - 0.4f : maxHeight;
			float newBottom = adjustedBottom + Layout.bMin.y;
			Vector3 newMax = new Vector3(xMin, 0, 0);
			Vector3 newMin = new Vector3(xMax, newBottom, 0);
			Layout.Reshape(newMax, newMin, true);
		}
		
		SpriteUtils.SetSprite(Panel, "title_" + campaign.FrameImage + "_frame", "title_familyguy_frame");
		SpriteUtils.SetSprite(LeftDecoration, "title_" + campaign.FrameImage + "_left_decor", "title_familyguy_left_decor");
		SpriteUtils.SetSprite(RightDecoration, "title_" + campaign.FrameImage + "_right_decor", "title_familyguy_right_decor");
	}	
}
