/*
 * Turns XML text, or the text of a Unity TextAsset, into an XmlDocument for the mappers, and
 * deserializes XML text into typed objects through XmlSerializer. Both paths set XmlResolver to
 * null, so external DTDs and entities are not fetched.
 */
using System;
using UnityEngine;
using System.Xml;

using System.IO;
using System.Xml.Serialization;

namespace DorvaDex.Data
{
    public static class XMLParser
    {
        public static XmlDocument ToXmlDoc(this TextAsset xml)
        {
            return ToXmlDoc(xml.text);
        }

        public static XmlDocument ToXmlDoc(this string xml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.PreserveWhitespace = false;
            xmlDoc.XmlResolver = null;
            
            // Each platform newline sequence becomes one space before parsing. An empty input
            // skips LoadXml and returns a document with no root element.
            string newText = xml.Replace(Environment.NewLine, " ");
            if (newText.Length > 0)
            {
                xmlDoc.LoadXml(newText);
            }
            return xmlDoc;
        }

        public static T DeserializeXml<T>(this String xml)
        {
            XmlSerializer s = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(xml))
            using (XmlTextReader xmlReader = new XmlTextReader(reader) { XmlResolver = null, WhitespaceHandling = WhitespaceHandling.Significant, Normalization = true })
            {
                return (T)s.Deserialize(xmlReader);
            }
        }
    }
}
