using DorvaDex;
using LanviMex.Data;
using CardBabies.Battle;
using Newtonsoft.Json;
using DorvaDex.Utils;
using UnityEngine;
using Utils;

/// <summary>
/// Adds no behaviour of its own; everything comes from Popup.
/// </summary>
public class PlatinumWelcomePopup : Popup {

	public PlatinumWelcomePopup()
	{
	}

}
