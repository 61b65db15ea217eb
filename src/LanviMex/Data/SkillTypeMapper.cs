/*
 * Builds SkillType objects from the root's direct skillType children, reading the plain fields,
 * the localized texts and an optional prefab reference for each one.
 */
using System.Collections.Generic;
using System.Xml;
using DorvaDex.Data;

using LanviMex.Utils;

namespace LanviMex.Data
{
    /// <summary>
    /// SkillType mapper to map XML data to SkillType DorvaDex XmlObject types
    /// </summary>
    public class SkillTypeMapper : IDataMapper
    {
        /// <summary>
        /// Map XML data to a list of SkillType.
        /// </summary>
        /// <param name="doc">XmlDocument to parse</param>
        /// <returns>List<XmlObject></returns>
        public List<XmlObject> Map(XmlDocument doc)
        {
            List<XmlObject> list = new List<XmlObject>();
            // SelectNodes with a bare name matches only direct children of the root element, so
            // nested skillType elements are not mapped. The list follows document order.
            XmlNodeList nodes = doc.DocumentElement.SelectNodes("skillType");
            foreach (XmlNode node in nodes)
            {
                list.Add(Map(node as XmlElement) as SkillType);
            }
            return list;
        }

        /// <summary>
        /// Map XML element to a SkillType object.
        /// </summary>
        /// <param name="element">XmlElement of SkillType data type to parse</param>
        /// <returns>XmlObject</returns>
        public XmlObject Map(XmlElement element)
        {
            SkillType skill = new SkillType();
            // The id is kept as a string and spliced into each localization key, so id "fire"
            // gives keys such as "Strings/skill_fire_name" and "Strings/skill_fire_short_desc".
            // The matching XML text is passed along with each key.
            skill.SkillTypeID = element.NodeToString("id");
            skill.Name = LocalizationUtil.getLocalizedString("Strings/skill_" + skill.SkillTypeID + "_name", element.NodeToString("name"));
            skill.Icon = element.NodeToString("icon");
            skill.Order = element.NodeToInt("order");
            skill.Desc = LocalizationUtil.getLocalizedString("Strings/skill_" + skill.SkillTypeID + "_desc", element.NodeToString("desc"));
            skill.ShortDesc = LocalizationUtil.getLocalizedString("Strings/skill_" + skill.SkillTypeID + "_short_desc", element.NodeToString("short_desc"));
            skill.Anim = element.NodeToString("anim");
            skill.ActorAnim = element.NodeToString("actor_anim");
            skill.TargetAnim = element.NodeToString("target_anim");
            skill.Projectile = element.NodeToString("projectile");
            skill.Sound = element.NodeToString("sound");
            skill.Hidden = element.NodeToBool("hidden");
            skill.Power = element.NodeToInt("power");
            

            //Load FX prefab
            XmlNode prefabNode = element.SelectSingleNode("prefab");

            // The prefab element is optional. Without it Asset stays null, so readers must check
            // Asset before using assetName or assetBundleID.
            if (prefabNode != null)
            {
                skill.Asset = new ServiceAssetPrefabData();
                // The name and bundle id come from attributes of the prefab element itself, not
                // from child elements.
                skill.Asset.assetName = prefabNode.OwnAttributeToString("asset");
                skill.Asset.assetBundleID = prefabNode.OwnAttributeToInt("bundle_id");
            }
            else
            {
                skill.Asset = null;
            }

            return skill;
        }

    }
}
