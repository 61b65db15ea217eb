using System;
using UnityEngine;

/// <summary>
/// Opens the guild chat; the screen that holds the button says how. It shows only while the
/// player is in a guild.
/// </summary>
public class GuildChatButton : MonoBehaviour
{
    public GameObject Contents;

    private Action _OnAction;

    void Awake()
    {
        Messenger.AddListener("MY_GUILD_UPDATED", updateDisplay);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener("MY_GUILD_UPDATED", updateDisplay);
    }

    void Start()
    {
        updateDisplay();
    }

    public void SetOnAction(Action callback)
    {
        _OnAction = callback;
    }

    /// <summary>
    /// Button handler.
    /// </summary>
    public void OnAction()
    {
        if (_OnAction != null)
        {
            _OnAction();
        }
    }

    private void updateDisplay()
    {
        Contents.SetActive(Managers.Guild.PlayerHasGuild);
    }
}
