using System.Collections.Generic;
using DorvaDex;
using DorvaDex.Data;
using System.Xml;

using LanviMex.Utils;

namespace LanviMex.Data
{
    /// <summary>
    /// CardLevel mapper to map XML data to CardLevel DorvaDex XmlObject types
    /// </summary>
    public class CardLevelMapper : IDataMapper
    {
        /// <summary>
        /// Map XML data to a list of CardLevel.
        /// </summary>
        /// <param name="doc">XmlDocument to parse</param>
        /// <returns>List<XmlObject></returns>
        public List<XmlObject> Map(XmlDocument doc)
        {
            List<XmlObject> list = new List<XmlObject>();
            // One CardLevel is made for each card_level child of the root, in document order.
            XmlNodeList nodes = doc.DocumentElement.SelectNodes("card_level");
            foreach (XmlNode node in nodes)
            {
                var cardLevelNode = Map(node as XmlElement) as CardLevel;
                
                list.Add(cardLevelNode);
            }
            return list;
        }

        /// <summary>
        /// Map XML element to a CardLevel object.
        /// </summary>
        /// <param name="element">XmlElement of CardLevel data type to parse</param>
        /// <returns>XmlObject</returns>
        public XmlObject Map(XmlElement element)
        {
            // Only fusion_level has an explicit default of 0, so it may be left out of the XML.
            // The other four fields are read without a default.
            return new CardLevel
            {
                Level = element.NodeToInt("level"),
                Rarity = element.NodeToInt("rarity"),
                Salvage = element.NodeToInt("salvage"),
                SPCost = element.NodeToInt("sp_cost"),
                FusionLevel = element.NodeToInt("fusion_level", 0)
            };
        }
    }
}
