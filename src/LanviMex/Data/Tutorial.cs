/*
 * Tutorial definitions deserialized by Newtonsoft in two layers. Raw data classes mirror the JSON,
 * and wrapper classes expose that data to game code. After a Tutorial is deserialized, its
 * callback turns each raw step into a TutorialStep, giving it the tutorial ID and a 1-based step
 * number. Each step wraps its message and highlights, so message text can be localized per
 * tutorial and step, and each highlight keeps its 0-based position. Most wrapper properties simply
 * forward to the underlying data object.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace LanviMex.Data
{
	public class Tutorial
	{
		[JsonProperty("id")]
		public readonly int ID;

		[JsonProperty ("name")]
		public readonly string Name;

		[JsonProperty ("abtest")]
		public readonly string ABTest;

		/// <summary>
		/// Raw step list filled from the "step" array; it starts empty, so a tutorial without steps
		/// yields an empty Steps list.
		/// </summary>
		[JsonProperty ("step")]
		List<TutorialStepData> rawSteps = new List<TutorialStepData>();

		/// <summary>
		/// Excluded from JSON and built only in the deserialization callback, so a Tutorial not
		/// created by Newtonsoft has Steps null.
		/// </summary>
		[JsonIgnore]
		public List<TutorialStep> Steps { get; private set; }

		/// <summary>
		/// Runs after Newtonsoft has filled the fields, so ID and rawSteps are set. Step numbers
		/// start at 1, so the third raw step becomes step 3.
		/// </summary>
		[OnDeserialized]
		void OnDeserializedMethod(StreamingContext context)
		{
			Steps = new List<TutorialStep> ();

			Steps = new List<TutorialStep> ();

			for(int i = 0; i < rawSteps.Count; i++)
			{
				Steps.Add (new TutorialStep (rawSteps[i], ID, i + 1));
			}
		}
	}

	/// <summary>
	/// Runtime view of one step: it keeps the raw data for its forwarding properties and builds the
	/// message and highlight wrappers once, in the constructor.
	/// </summary>
	public class TutorialStep
	{
		public readonly TutorialMessage Message;
		public readonly List<TutorialHighlight> Highlights;

		TutorialStepData _stepData;

		int _tutorialID;
		int _stepID;

		public TutorialStep (TutorialStepData stepData, int tutorialID, int stepID)
		{
			_stepData = stepData;
			_tutorialID = tutorialID;
			_stepID = stepID;

			// Message stays null when the step has no "message" object, so callers must check it
			// before use.
			if (stepData.Message != null) {
				Message = new TutorialMessage (stepData.Message, tutorialID, stepID);
			}

			// Highlights is always a list, empty when the data has none; each wrapper gets its
			// 0-based index as its order.
			Highlights = new List<TutorialHighlight> ();

			if (stepData.Highlights != null) {
				for (int i = 0; i < stepData.Highlights.Count; i++) {
					Highlights.Add(new TutorialHighlight (stepData.Highlights [i], i));
				}
			}
		}

		public TutorialTrigger Trigger
		{
			get
			{
				return _stepData.Trigger;
			}
		}

		/// <summary>
		/// Returns the data's own list, not a copy.
		/// </summary>
		public List<TutorialArrow> Arrows
		{
			get
			{
				return _stepData.Arrows;
			}
		}

		public string Unhighlight
		{
			get
			{
				return _stepData.Unhighlight;
			}
		}

		public TutorialAction Action
		{
			get
			{
				return _stepData.Action;
			}
		}

		public string TrackingDescription
		{
			get
			{
				return _stepData.TrackingDescription;
			}
		}

		public string TrackingStep
		{
			get
			{
				return _stepData.TrackingStep;
			}
		}
		
		public bool TrackingFinal
		{
			get
			{
				return _stepData.TrackingFinal;
			}
		}
	}

	/// <summary>
	/// Wraps message data; only Text is localized, and every other property is passed through
	/// unchanged.
	/// </summary>
	public class TutorialMessage
	{
		
		TutorialMessageData _messageData;

		int _tutorialID;
		int _stepID;

		public TutorialMessage (TutorialMessageData messageData, int tutorialID, int stepID)
		{
			_messageData = messageData;
			_tutorialID = tutorialID;
			_stepID = stepID;
		}

		/// <summary>
		/// Key example: tutorial 4, step 2 gives "Strings/tutorial_4_step_2_text_1", with the raw
		/// text as the second argument.
		/// </summary>
		public string Text
		{
			get
			{
				return LanviMex.Utils.LocalizationUtil.getLocalizedString ("Strings/tutorial_" + _tutorialID + "_step_" + _stepID + "_text_1", _messageData.Text);
			}
		}

		public string Character
		{
			get
			{
				return _messageData.Character;
			}
		}

		public bool ShowIsland
		{
			get
			{
				return _messageData.ShowIsland;
			}
		}

		public string Position
		{
			get
			{
				return _messageData.Position;
			}
		}

		public float OffsetX
		{
			get
			{
				return _messageData.OffsetX;
			}
		}

		public float OffsetY
		{
			get
			{
				return _messageData.OffsetY;
			}
		}

		public float SpeechBubbleOffsetY
		{
			get
			{
				return _messageData.SpeechBubbleOffsetY;
			}
		}

		public string TransitionIn
		{
			get
			{
				return _messageData.TransitionIn;
			}
		}

		public string TransitionOut
		{
			get
			{
				return _messageData.TransitionOut;
			}
		}

		public float Delay
		{
			get
			{
				return _messageData.Delay;
			}
		}

		public int BundleID
		{
			get
			{
				return _messageData.BundleID;
			}
		}
	}

	/// <summary>
	/// Trigger condition given as scene, event and value strings, each null when absent.
	/// </summary>
	public class TutorialTrigger
	{
		[JsonProperty("scene")]
		public readonly string Scene;

		[JsonProperty("event")]
		public readonly string Event;

		[JsonProperty("value")]
		public readonly string Value;
	}

	/// <summary>
	/// Action parameters as string pairs; Name reads the "name" entry and throws
	/// KeyNotFoundException if that entry is missing.
	/// </summary>
	public class TutorialAction : Dictionary<string, string>
	{
		public string Name { get { return this["name"]; } }
	}

	/// <summary>
	/// Arrow pointer settings read directly from JSON; ShowHighlight is true unless the JSON sets
	/// it.
	/// </summary>
	public class TutorialArrow
	{
		[JsonProperty("id")]
		public readonly string ObjectID;

		[JsonProperty("position")]
		public readonly string Position;

		[JsonProperty("delay")]
		public readonly float Delay;

		[JsonProperty("offsetX")]
		public readonly float OffsetX;

		[JsonProperty("offsetY")]
		public readonly float OffsetY;

		[JsonProperty("showHighlight")]
		public readonly bool ShowHighlight = true;
	}

	/// <summary>
	/// Wraps highlight data together with its position in the step's highlight list, which is
	/// passed in as order.
	/// </summary>
	public class TutorialHighlight
	{
		TutorialHighlightData _highlightData;

		int _order = 0;

		public TutorialHighlight (TutorialHighlightData highlightData, int order)
		{
			_highlightData = highlightData;
			_order = order;
		}

		public string Name
		{
			get
			{
				return _highlightData.Name;
			}
		}

		public string Tag
		{
			get
			{
				return _highlightData.Tag;
			}
		}

		public int Order
		{
			get
			{
				return _order;
			}
		}

		public string OnTap
		{
			get
			{
				return _highlightData.OnTap;
			}
		}

		public string OnDrag
		{
			get
			{
				return _highlightData.OnDrag;
			}
		}

		public string DragTarget
		{
			get
			{
				return _highlightData.DragTarget;
			}
		}

		public bool ShowHighlight
		{
			get
			{
				return _highlightData.ShowHighlight;
			}
		}

		public float Delay
		{
			get
			{
				return _highlightData.Delay;
			}
		}
	}

	/// <summary>
	/// Raw step as it appears in JSON; Arrows and Highlights start as empty lists, while Trigger,
	/// Message, Action and the strings are null when absent.
	/// </summary>
	public class TutorialStepData
	{
		[JsonProperty("trigger")]
		public readonly TutorialTrigger Trigger;

		[JsonProperty("message")]
		public readonly TutorialMessageData Message;

		[JsonProperty ("arrow")]
		public readonly List<TutorialArrow> Arrows = new List<TutorialArrow>();

		[JsonProperty ("highlight")]
		public readonly List<TutorialHighlightData> Highlights = new List<TutorialHighlightData>();

		[JsonProperty("unhighlight")]
		public readonly string Unhighlight;

		[JsonProperty("action")]
		public readonly TutorialAction Action;

		[JsonProperty("trackingDescription")]
		public readonly string TrackingDescription;

		[JsonProperty("trackingStep")]
		public readonly string TrackingStep;

		[JsonProperty("trackingFinal")]
		public readonly bool TrackingFinal;
		
	}

	/// <summary>
	/// Defaults apply when the JSON omits a field; OffsetX defaults to 1.0, while OffsetY and the
	/// other numbers default to 0.
	/// </summary>
	public class TutorialMessageData
	{
		[JsonProperty ("text")]
		public readonly string Text = string.Empty;

		[JsonProperty("character")]
		public readonly string Character = string.Empty;

		[JsonProperty("showIsland")]
		public readonly bool ShowIsland = false;

		[JsonProperty("bundleId")]
		public readonly int BundleID = 0;

		[JsonProperty("position")]
		public readonly string Position = string.Empty;

		[JsonProperty("offsetY")]
		public readonly float OffsetY = 0.0f;

		[JsonProperty("speechBubbleOffsetY")]
		public readonly float SpeechBubbleOffsetY = 0.0f;

		[JsonProperty("transitionIn")]
		public readonly string TransitionIn = string.Empty;

		[JsonProperty("transitionOut")]
		public readonly string TransitionOut = string.Empty;

		[JsonProperty("delay")]
		public readonly float Delay = 0.0f;

		[JsonProperty("offsetX")]
		public readonly float OffsetX = 1.0f;
	}

	/// <summary>
	/// Raw highlight entry; ShowHighlight defaults to true, and the other fields to null or 0.
	/// </summary>
	public class TutorialHighlightData
	{
		[JsonProperty ("name")]
		public readonly string Name;

		[JsonProperty ("tag")]
		public readonly string Tag;

		[JsonProperty ("onTap")]
		public readonly string OnTap;

		[JsonProperty ("onDrag")]
		public readonly string OnDrag;

		[JsonProperty ("dragTarget")]
		public readonly string DragTarget;

		[JsonProperty ("showHighlight")]
		public readonly bool ShowHighlight = true;

		[JsonProperty ("delay")]
		public readonly float Delay;
	}
}
