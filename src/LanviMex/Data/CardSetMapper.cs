using System.Collections.Generic;
using System.Xml;
using DorvaDex.Data;

using LanviMex.Utils;


namespace LanviMex.Data
{
    /// <summary>
    /// CardSet mapper to map XML data to CardSet DorvaDex XmlObject types
    /// </summary>
    public class CardSetMapper : IDataMapper
    {
        /// <summary>
        /// Map XML data to a list of CardSet.
        /// </summary>
        /// <param name="doc">XmlDocument to parse</param>
        /// <returns>List<XmlObject></returns>
        public List<XmlObject> Map(XmlDocument doc)
        {
            List<XmlObject> list = new List<XmlObject>();
            // The element name is camel-case cardSet, unlike the underscored names used by most
            // other mappers.
            XmlNodeList nodes = doc.DocumentElement.SelectNodes("cardSet");
            foreach (XmlNode node in nodes)
            {
                list.Add(Map(node as XmlElement) as CardSet);
            }
            return list;
        }

        /// <summary>
        /// Map XML element to a CardSet object.
        /// </summary>
        /// <param name="element">XmlElement of CardSet data type to parse</param>
        /// <returns>XmlObject</returns>
        public XmlObject Map(XmlElement element)
        {
            // The icon comes from the picture element. Name gets no localization lookup, so it is
            // the raw XML text.
            return new CardSet
            {
                ID = element.NodeToInt("id"),
                Name = element.NodeToString("name"),
                Icon = element.NodeToString("picture"),
                Visible = element.NodeToBool("visible"),
            };
        }
    }
}
