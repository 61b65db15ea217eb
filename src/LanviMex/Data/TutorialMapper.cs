/*
 * Builds Tutorial objects from XML, each holding an ordered list of steps. A step's trigger,
 * message, action, highlights, unhighlights, arrows and tracking fields are read from that step's
 * own child elements. Plain and A/B tutorials go through the same per-element Map, and each step's
 * position feeds the localization key of its message text. Parts missing from a step stay null
 * rather than empty.
 */
using System.Collections.Generic;
using System.Xml;

using DorvaDex.Data;
using LanviMex.Utils;

namespace LanviMex.Data
{
    /// <summary>
    /// Tutorial mapper to map XML data to Tutorial DorvaDex XmlObject types
    /// </summary>
    public class TutorialMapper : IDataMapper
    {
        /// <summary>
        /// Maps XML to a list of Tutorial objects.
        /// </summary>
        /// <param name="doc">XmlDocument to parse</param>
        /// <returns>List<XmlObject></returns>
        public List<XmlObject> Map(XmlDocument doc)
        {
            List<XmlObject> list = new List<XmlObject>();
            XmlNodeList nodes = doc.DocumentElement.SelectNodes("tutorial");
            foreach (XmlNode node in nodes)
            {
                var tutorialNode = Map(node as XmlElement) as Tutorial;
                
                list.Add(tutorialNode);
            }
            // A/B variants are read in a second pass and appended after every plain tutorial, so
            // list order is not document order. StaticDataProvider.FindByID takes the first match,
            // so an ID shared by both kinds resolves to the plain tutorial.
            XmlNodeList nodes_ab = doc.DocumentElement.SelectNodes("tutorial-ab");
            foreach (XmlNode node in nodes_ab)
            {
                var tutorialNode = Map(node as XmlElement) as Tutorial;

                list.Add(tutorialNode);
            }
            return list;
        }

        /// <summary>
        /// Maps an XmlElement to the product Tutorial object.
        /// </summary>
        /// <param name="element">XmlElement type to be mapped into a DorvaDex XmlObject.</param>
        /// <returns>A Tutorial object.</returns>
        public XmlObject Map(XmlElement element)
        {
            Tutorial tutorial = new Tutorial();
            tutorial.ID = element.NodeToInt("id");
            tutorial.Name = element.NodeToString("name");
            tutorial.ABTest = element.NodeToString("abtest");

            XmlNode attrNode;
            // Steps are counted from 1, and the count goes up before any part is read. Every step
            // element therefore takes one number, whether or not it has a message.
            int stepOrder = 0;

            var stepNodes = element.SelectAllNodes("step");
            foreach (XmlNode stepNode in stepNodes)
            {
                stepOrder++;
                TutorialStep step = new TutorialStep();

                // TRIGGERS
                attrNode = stepNode.SelectSingleNode("trigger");
                // Trigger, message and action each come from the first matching child of the step.
                // attrNode is overwritten by every SelectSingleNode, so a missing part never
                // inherits the previous one.
                if (attrNode != null)
                {
                    step.Trigger = new TutorialTrigger();
                    step.Trigger.Scene = attrNode.OwnAttributeToString("scene");
                    step.Trigger.Event = attrNode.OwnAttributeToString("event");
                    step.Trigger.Value = attrNode.OwnAttributeToString("value");
                }

                // MESSAGE
                attrNode = stepNode.SelectSingleNode("message");
                if (attrNode != null)
                {
                    step.Message = new TutorialMessage();
                    // The key joins the tutorial ID and the step number: the third step of
                    // tutorial 5 gives "Strings/tutorial_5_step_3_text_1". The message's text is
                    // passed along with it.
                    step.Message.Text = LocalizationUtil.getLocalizedString("Strings/tutorial_" + tutorial.ID + "_step_" + stepOrder + "_text_1",attrNode.NodeToString("text", string.Empty));
                    step.Message.Character = attrNode.NodeToString("character", string.Empty);
                    step.Message.ShowIsland = attrNode.NodeToBool("showIsland", true);
                    step.Message.Position = attrNode.NodeToString("position", string.Empty);                    
                    // Offsets fall back to 0, except OffsetX, which falls back to 1. float.Parse
                    // throws on a value that is not a number.
                    step.Message.OffsetY = float.Parse(attrNode.NodeToString("offsetY", "0"));
                    step.Message.OffsetX = float.Parse(attrNode.NodeToString("offsetX", "1"));
                    step.Message.SpeechBubbleOffsetY = float.Parse(attrNode.NodeToString("speechBubbleOffsetY", "0"));
                    // The transitions and the delay are read as attributes of the message element,
                    // while the other message fields go through NodeToString.
                    step.Message.TransitionIn = attrNode.OwnAttributeToString("transitionIn", string.Empty);
                    step.Message.TransitionOut = attrNode.OwnAttributeToString("transitionOut", string.Empty);
                    step.Message.Delay = float.Parse(attrNode.OwnAttributeToString("delay", "0"));
                    step.Message.BundleID = attrNode.NodeToInt("bundleId", 0);
                }

                // ACTION
                attrNode = stepNode.SelectSingleNode("action");
                if (attrNode != null)
                {
                    step.Action = new TutorialAction();

                    // The name attribute becomes the action name, and every other attribute
                    // becomes an argument. Args stays null when name is the only attribute.
                    // Attribute names are unique within one element, so Add never meets a
                    // duplicate key here.
                    foreach (XmlAttribute attribute in attrNode.Attributes)
                    {
                        if (attribute.Name == "name")
                        {
                            step.Action.Name = attribute.Value;
                        }
                        else
                        {
                            if (step.Action.Args == null)
                            {
                                step.Action.Args = new Dictionary<string, string>();
                            }

                            step.Action.Args.Add(attribute.Name, attribute.Value);
                        }
                    }
                }

                // HIGHLIGHT
                int siblingIndex = 0;
                var highlightNodes = stepNode.SelectAllNodes("highlight");
                foreach (XmlNode highlightNode in highlightNodes)
                {
                    // Lists are created on first use, so a step with no highlight elements keeps
                    // Highlights null.
                    if (step.Highlights == null)
                    {
                        step.Highlights = new List<TutorialHighlight>();
                    }

                    TutorialHighlight highlight = new TutorialHighlight();
                    highlight.Tag = highlightNode.OwnAttributeToString("tag");
                    highlight.Name = highlightNode.OwnAttributeToString("name");
                    highlight.OnTap = highlightNode.OwnAttributeToString("onTap");
                    highlight.OnDrag = highlightNode.OwnAttributeToString("onDrag");
                    highlight.DragTarget = highlightNode.OwnAttributeToString("dragTarget");
                    highlight.Delay = float.Parse(highlightNode.OwnAttributeToString("delay", "0"));
                    // Order is the zero-based position among this step's highlight elements, so
                    // the second highlight gets 1.
                    highlight.Order = siblingIndex;
                    highlight.ShowHighlight = highlightNode.OwnAttributeToBool("showHighlight", true);

                    step.Highlights.Add(highlight);

                    siblingIndex++;
                }

                // UNHIGHLIGHT
                var unhighlightNodes = stepNode.SelectAllNodes("unhighlight");
                foreach (XmlNode unhighlightNode in unhighlightNodes)
                {
                    if (step.Unhighlights == null)
                    {
                        step.Unhighlights = new List<string>();
                    }

                    // Only the name attribute of each unhighlight element is kept.
                    string nameValue = unhighlightNode.OwnAttributeToString("name");
                    step.Unhighlights.Add(nameValue);
                }

                // ARROW
                var arrowNodes = stepNode.SelectAllNodes("arrow");
                foreach (XmlNode arrowNode in arrowNodes)
                {
                    if (step.Arrows == null)
                    {
                        step.Arrows = new List<TutorialArrow>();
                    }

                    // ARROW
                    TutorialArrow arrow = new TutorialArrow();
                    arrow.ObjectID = arrowNode.OwnAttributeToString("id");
                    arrow.Position = arrowNode.OwnAttributeToString("position");
                    arrow.Delay = float.Parse(arrowNode.OwnAttributeToString("delay", "0"));
                    // Arrow offsets and delay default to 0 when absent, and showHighlight defaults
                    // to true.
                    arrow.OffsetX = float.Parse(arrowNode.OwnAttributeToString("offsetX", "0"));
                    arrow.OffsetY = float.Parse(arrowNode.OwnAttributeToString("offsetY", "0"));
                    arrow.ShowHighlight = arrowNode.OwnAttributeToBool("showHighlight", true);

                    step.Arrows.Add(arrow);
                }

                // TRACKING
                step.TrackingStep = stepNode.NodeToString("trackingStep", string.Empty);
                // The tracking text fields default to empty, and TrackingFinal defaults to false,
                // when absent.
                step.TrackingDescription = stepNode.NodeToString("trackingDescription", string.Empty);
                step.TrackingFinal = stepNode.NodeToBool("trackingFinal", false);

                // ADD to list
                tutorial.Steps.Add(step);
            }

            // Steps sit in tutorial.Steps in document order, matching the numbers used in their
            // localization keys.
            return tutorial;
        }
    }
}
