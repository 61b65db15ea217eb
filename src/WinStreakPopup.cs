/// <summary>
/// Popup with no members of its own; all of its behaviour comes from Popup.
/// </summary>
public class WinStreakPopup : Popup
{
}
