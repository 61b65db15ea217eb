using System.Collections.Generic;
using System.Xml;

using DorvaDex.Data;
using LanviMex.Utils;


namespace LanviMex.Data
{
    /// <summary>
    /// Campaign mapper to map XML data to Campaign DorvaDex XmlObject types
    /// </summary>
    public class CampaignMapper : IDataMapper
    {
        /// <summary>
        /// Map XML data to a list of Campaign.
        /// </summary>
        /// <param name="doc">XmlDocument to parse</param>
        /// <returns>List<XmlObject></returns>
        public List<XmlObject> Map(XmlDocument doc)
        {
            List<XmlObject> list = new List<XmlObject>();
            // Only direct campaign children of the root are read, and the list keeps document
            // order.
            XmlNodeList nodes = doc.DocumentElement.SelectNodes("campaign");
            foreach (XmlNode node in nodes)
            {
                var campaignNode = Map(node as XmlElement) as Campaign;
                
                list.Add(campaignNode);
            }
            return list;
        }

        /// <summary>
        /// Map XML element to a Campaign object.
        /// </summary>
        /// <param name="element">XmlElement of Campaign data type to parse</param>
        /// <returns>XmlObject</returns>
        public XmlObject Map(XmlElement element)
        {
            Campaign campaign = new Campaign();
            campaign.ID = element.NodeToInt("id");
            // The string keys are built from the ID, so campaign 3 looks up
            // Strings/campaign_3_name and Strings/campaign_3_location.
            campaign.Name = LocalizationUtil.getLocalizedString("Strings/campaign_" + campaign.ID + "_name", element.NodeToString("name"));
            campaign.CampaignReq = element.NodeToInt("campaign_req");
            campaign.BoardID = element.NodeToInt("board_id");
            campaign.LocationName = LocalizationUtil.getLocalizedString("Strings/campaign_" + campaign.ID + "_location", element.NodeToString("location"));
            campaign.TerrainImage = element.NodeToString("terrain");
            campaign.FrameImage = element.NodeToString("frame");
            campaign.BackgroundImage = element.NodeToString("background");
            campaign.SkyImage = element.NodeToString("sky");
            campaign.BundleID = element.NodeToInt("asset_bundle");
            campaign.Missions = new List<int>();

            // Each campaign needs a missions element. Its mission_id values are added in document
            // order, duplicates included.
            XmlNode missions = element.SelectSingleNode("missions");
            foreach (XmlNode node in missions.SelectAllNodes("mission_id"))
            {
                // Each mission ID comes from the node's own text, with 0 passed as the default.
                campaign.Missions.Add(node.OwnNodeToInt(0));
            }

            return campaign;
        }
    }   

}
