/*
 * Declares a popup type with no members beyond those it inherits from Popup.
 */
using UnityEngine;

public class DebugSwitchAccountPopup : Popup
{
}
