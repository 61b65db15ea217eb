using System.Collections.Generic;
using System.Xml;
using DorvaDex.Data;

using LanviMex.Utils;

namespace LanviMex.Data
{
    /// <summary>
    /// Fusion mapper to map XML data to Fusion DorvaDex XmlObject types
    /// </summary>
    public class FusionMapper : IDataMapper
    {
        /// <summary>
        /// Map XML data to a list of Fusion.
        /// </summary>
        /// <param name="doc">XmlDocument to parse</param>
        /// <returns>List<XmlObject></returns>
        public List<XmlObject> Map(XmlDocument doc)
        {
            List<XmlObject> list = new List<XmlObject>();
            XmlNodeList nodes = doc.DocumentElement.SelectNodes("fusion");
            foreach (XmlNode node in nodes)
            {
                var fusion = Map(node as XmlElement) as Fusion;
                
                list.Add(fusion);
            }
            return list;
        }

        /// <summary>
        /// Map XML element to a Fusion object.
        /// </summary>
        /// <param name="element">XmlElement of Fusion data type to parse</param>
        /// <returns>XmlObject</returns>
        public XmlObject Map(XmlElement element)
        {
            Fusion fusion = new Fusion();
            // The fusion's own ID is the resulting card, read from card_id.
            fusion.ID = element.NodeToInt("card_id");

            // At least two resource children are required. Only the first two are read, each
            // through its card_id attribute.
            var resources = element.SelectAllNodes("resource");
            fusion.fuseCard1ID = ((XmlNode)resources.Item(0).Attributes["card_id"]).Value.ToInt();
            fusion.fuseCard2ID = ((XmlNode)resources.Item(1).Attributes["card_id"]).Value.ToInt();

            // Ordering the pair means 12 + 5 and 5 + 12 both store 5 then 12, so lookups can
            // compare in one fixed order.
            if (fusion.fuseCard1ID > fusion.fuseCard2ID)
            {
                int tempvalue = fusion.fuseCard1ID;
                fusion.fuseCard1ID = fusion.fuseCard2ID;
                fusion.fuseCard2ID = tempvalue;
            }

            return fusion;
        }
    }
}
