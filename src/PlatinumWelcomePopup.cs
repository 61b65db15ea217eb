/*
 * A Popup subclass with no behaviour beyond the base Popup's.
 */
using DorvaDex;
using LanviMex.Data;
using Newtonsoft.Json;
using UnityEngine;

public class PlatinumWelcomePopup : Popup {

	public PlatinumWelcomePopup()
	{
	}

}
