using System.Collections.Generic;
using System.Xml;
using DorvaDex.Data;

using LanviMex.Utils;

namespace LanviMex.Data
{
    /// <summary>
    /// Mission mapper to map XML data to Mission DorvaDex XmlObject types
    /// </summary>
    public class MissionMapper : IDataMapper
    {
        /// <summary>
        /// Map XML data to a list of Mission.
        /// </summary>
        /// <param name="doc">XmlDocument to parse</param>
        /// <returns>List<XmlObject></returns>
        public List<XmlObject> Map(XmlDocument doc)
        {
            List<XmlObject> list = new List<XmlObject>();
            XmlNodeList nodes = doc.DocumentElement.SelectNodes("mission");
            foreach (XmlNode node in nodes)
            {
                var mission = Map(node as XmlElement) as Mission;
                
                list.Add(mission);
            }
            return list;
        }

        /// <summary>
        /// Map XML element to a Mission object.
        /// </summary>
        /// <param name="element">XmlElement of Mission data type to parse</param>
        /// <returns>XmlObject</returns>
        public XmlObject Map(XmlElement element)
        {
            Mission mission = new Mission();
            mission.ID = element.NodeToInt("id");
            // The keys follow the ID, so mission 7 uses Strings/mission_7_name and
            // Strings/mission_7_desc.
            mission.Name = LocalizationUtil.getLocalizedString("Strings/mission_" + mission.ID + "_name",element.NodeToString("name"));
            mission.Desc = LocalizationUtil.getLocalizedString("Strings/mission_" + mission.ID + "_desc",element.NodeToString("desc"));

            mission.EnemyName = element.NodeToString("enemy_name");
            // Health is kept as text and is not parsed to a number.
            mission.EnemyHealth = element.NodeToString("health");
            mission.CommanderID = element.NodeToInt("commander");
            mission.CommanderLevel = element.NodeToInt("commander_level");
            mission.EnergyReq = element.NodeToInt("energy");

            // If several speech elements appear, each one replaces the last and only the final one
            // is kept. With none, IntroSpeech is not set here. The same holds for speech_end and
            // OutroSpeech.
            foreach (XmlNode node in element.SelectAllNodes("speech"))
            {
                //Only one speech should exist per node.
                mission.IntroSpeech = loadSpeech(node);
            }
            foreach (XmlNode node in element.SelectAllNodes("speech_end"))
            {
                //Only one speech should exist per node.
                mission.OutroSpeech = loadSpeech(node);
            }

            return mission;
        }

        /// <summary>
        /// Builds a Speech from the line children of a speech element, keeping document order.
        /// </summary>
        protected Speech loadSpeech(XmlNode element)
        {
            Speech speechData = new Speech();
            foreach (XmlNode node in element.SelectAllNodes("line"))
            {
                SpeechLine line = new SpeechLine();
                line.Picture = node.NodeToString("commander");
                // Only an enemy value of exactly 1 marks the line as the enemy's. A missing value
                // counts as 0.
                line.IsEnemy = node.NodeToInt("enemy", 0) == 1;
                line.Text = node.NodeToString("text");
                speechData.Lines.Add(line);
            }
            return speechData;
        }
    }
    /// <summary>
    /// Speech Object to help to make the data structure that can handle multiple speech with or without multiple commanders.  
    /// </summary>
    public class Speech : XmlObject
    {
        /// <summary>
        /// Lines starts empty so loadSpeech can add to it directly.
        /// </summary>
        public Speech()
        {
            Lines = new List<SpeechLine>();
        }

        ///<summary>
        ///An ordered list of speech lines.
        ///</summary>
        public List<SpeechLine> Lines { get; set; }
    }
}
