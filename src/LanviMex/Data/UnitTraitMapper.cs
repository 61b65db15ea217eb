using System.Collections.Generic;
using System.Xml;
using DorvaDex.Data;

using LanviMex.Utils;

namespace LanviMex.Data
{
    /// <summary>
    /// UnitTrait mapper to map XML data to UnitTrait DorvaDex XmlObject types
    /// </summary>
    public class UnitTraitMapper : IDataMapper
    {
        /// <summary>
        /// Map XML data to a list of UnitTrait.
        /// </summary>
        /// <param name="doc">XmlDocument to parse</param>
        /// <returns>List<XmlObject></returns>
        public List<XmlObject> Map(XmlDocument doc)
        {
            List<XmlObject> list = new List<XmlObject>();
            // One UnitTrait is made for each unit_trait child of the root, in document order. The
            // ID is kept as a string.
            XmlNodeList nodes = doc.DocumentElement.SelectNodes("unit_trait");
            foreach (XmlNode node in nodes)
            {
                list.Add(Map(node as XmlElement) as UnitTrait);
            }
            return list;
        }

        /// <summary>
        /// Map XML element to a UnitTrait object.
        /// </summary>
        /// <param name="element">XmlElement of UnitTrait data type to parse</param>
        /// <returns>XmlObject</returns>
        public XmlObject Map(XmlElement element)
        {
            // The localization key comes from the lower-cased name, not the ID, so a trait named
            // Fire uses Strings/trait_fire_name. Renaming a trait changes its key.
            return new UnitTrait
            {
                TraitID = element.NodeToString("id"),
                Name = LocalizationUtil.getLocalizedString("Strings/trait_" + element.NodeToString("name").ToLower() + "_name", element.NodeToString("name")),
                Icon = element.NodeToString("icon")
            };
        }
    }
}
