using System.Collections.Generic;
using System.Xml;
using DorvaDex.Data;

using LanviMex.Utils;

namespace LanviMex.Data
{
    /// <summary>
    /// UnitType mapper to map XML data to UnitType DorvaDex XmlObject types
    /// </summary>
    public class UnitTypeMapper : IDataMapper
    {
        /// <summary>
        /// Map XML data to a list of UnitType.
        /// </summary>
        /// <param name="doc">XmlDocument to parse</param>
        /// <returns>List<XmlObject></returns>
        public List<XmlObject> Map(XmlDocument doc)
        {
            List<XmlObject> list = new List<XmlObject>();
            // One UnitType is made for each unit_type child of the root, in document order.
            XmlNodeList nodes = doc.DocumentElement.SelectNodes("unit_type");
            foreach (XmlNode node in nodes)
            {
                list.Add(Map(node as XmlElement) as UnitType);
            }
            return list;
        }

        /// <summary>
        /// Map XML element to a UnitType object.
        /// </summary>
        /// <param name="element">XmlElement of UnitType data type to parse</param>
        /// <returns>XmlObject</returns>
        public XmlObject Map(XmlElement element)
        {
            // Name gets no localization lookup, so it is the raw XML text. The card back asset
            // comes from the cardBack element.
            return new UnitType
            {
                ID = element.NodeToInt("id"),
                Name = element.NodeToString("name"),
                CardBackAsset = element.NodeToString("cardBack"),
                Logo = element.NodeToString("logo")
            };
        }
    }
}
