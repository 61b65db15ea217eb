/*
 * Reads board definitions from XML. The mapper takes each "board" element under the document root
 * and builds a Board with its id, name and background. Each "building" child becomes a
 * BoardBuilding and each "quest" child becomes a BoardTrigger. The resulting Board then finds its
 * buildings and triggers by board position.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

using DorvaDex.Data;
using LanviMex.Utils;



namespace LanviMex
{
    namespace Data
    {
        
        public class BoardMapper : IDataMapper
        {
            /// <summary>
            /// Returns one Board per "board" element in document order, or an empty list when there
            /// are none.
            /// </summary>
            public List<XmlObject> Map(XmlDocument doc)
            {
                List<XmlObject> retVal = new List<XmlObject>();
                XmlNodeList allElements = doc.DocumentElement.SelectNodes("board");
                foreach (XmlNode node in allElements)
                {
                    Board board = Map(node as XmlElement) as Board;
                    retVal.Add(board);
                }
                return retVal;
            }

            public XmlObject Map(XmlElement element)
            {
                Board board = new Board();
                board.ID = element.NodeToInt("id");
                board.Name = element.NodeToString("name");
                board.Background = element.NodeToString("background");
                // Both lists are always created, so a board without building or quest children
                // gets empty lists. The position lookups iterate over these lists and would fail
                // on null.
                board.Buildings = new List<BoardBuilding>();
                foreach (XmlNode child in element.SelectAllNodes("building"))
                {
                    BoardBuilding buildingData = new BoardBuilding();
                    buildingData.Position = child.NodeToInt("pos");
                    buildingData.Name = child.NodeToString("name");
                    buildingData.Image = child.NodeToString("image");
                    board.Buildings.Add(buildingData);
                }

                board.Triggers = new List<BoardTrigger>();
                // Quest children become triggers, with the quest id stored as the trigger's ID.
                foreach (XmlNode child in element.SelectAllNodes("quest"))
                {
                    BoardTrigger triggerData = new BoardTrigger();
                    triggerData.ID = child.NodeToInt("quest_id");
                    triggerData.Position = child.NodeToInt("pos");
                    triggerData.Anim = child.NodeToString("animation");
                    triggerData.Desc = child.NodeToString("desc");

                    // Type and Num are read as attributes addressed through "trigger", not as
                    // child node values like the fields above.
                    triggerData.Type = child.AttributeToString("trigger", "type");
                    triggerData.Num = child.AttributeToInt("trigger", "num");
                    board.Triggers.Add(triggerData);
                }
                
                return board;
            }
        }
        

        public class Board : XmlObject
        {
            public string Background;
            public List<BoardBuilding> Buildings;
            public List<BoardTrigger> Triggers;

            /// <summary>
            /// Linear scan that returns the first building whose Position equals pos, or null when
            /// none matches. With duplicate positions, the one earlier in XML order wins.
            /// </summary>
            public BoardBuilding GetBuildingByPos(int pos)
            {
                foreach (BoardBuilding building in Buildings)
                {
                    if (building.Position == pos)
                    {
                        return building;
                    }
                }
                return null;
            }

            /// <summary>
            /// Same first-match scan over the triggers; a position with no quest yields null.
            /// </summary>
            public BoardTrigger GetTriggerByPos(int pos)
            {
                foreach (BoardTrigger trigger in Triggers)
                {
                    if (trigger.Position == pos)
                    {
                        return trigger;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Building placed at a board position, with the image name taken from XML.
        /// </summary>
        public class BoardBuilding : XmlObject
        {
            public int Position;
            public string Image;
        }

        /// <summary>
        /// Quest trigger at a board position; Type and Num hold its trigger settings and Anim the
        /// animation name.
        /// </summary>
        public class BoardTrigger : XmlObject
        {
            public int Position;
            public string Image;
            public string Anim;

            public string Type;
            public int Num;
        }
    }
}
