/*
 * Asks for a numeric player ID, sends a guild invite to it and reports the outcome through message
 * popups and an optional callback.
 */
using System;
using LanviMex.Utils;
using UnityEngine;

public class InviteToGuildPopup : Popup 
{
    public tk2dUITextInput PlayerIdInputField;
    private Action<string> _OnInviteAction;

	public override Popup Init ()
	{
        base.Init();
        PlayerIdInputField.Text = string.Empty;
        return this;
    }

    public void setOnInviteAction(Action<string> callback)
    {
        _OnInviteAction = callback;
    }

    public void OnInvite()
    {
        int playerId = 0;
        // Non-numeric input, including an empty field, shows an error and sends nothing.
        if(!int.TryParse(PlayerIdInputField.Text, out playerId))
        {
            string msg = LocalizationUtil.getLocalizedString("Messages/Invalid ID Message", "Invalid player ID");
            Managers.Popup.Message(msg);
            return;
        }
        // Touch stays off until the server answers; a failed invite only turns it back on.
        IsTouchEnabled = false;
        Managers.Guild.SendInvite(playerId, (response) =>
        {
            IsTouchEnabled = true;
            if (response.Response.Result)
            {
                string msg = LocalizationUtil.getLocalizedString("Messages/Invitation Sent Message", "Invitation sent!");
                // The callback gets the field's text, not the parsed ID, and is skipped when none
                // was set.
                Managers.Popup.Message(msg, null, delegate (Popup x)
                {
                    if(_OnInviteAction != null)
                    {
                        _OnInviteAction.Invoke(PlayerIdInputField.Text);
                    }

                });
            }
        });
    }
}
