using System;
using UnityEngine;

/// <summary>
/// The guild button: it shows the player's guild badge and opens the guild, or, for a player
/// without a guild, the way to join one.
/// </summary>
public class GuildButton : MonoBehaviour
{
    public tk2dSprite Badge;
    public GameObject NoGuildIcon;

    private Action _OnAction;
    private Action _OnNoGuildAction;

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

    public void SetOnNoGuildAction(Action callback)
    {
        _OnNoGuildAction = callback;
    }

    /// <summary>
    /// Button handler.
    /// </summary>
    public void OnAction()
    {
        Action action = Managers.Guild.PlayerHasGuild ? _OnAction : _OnNoGuildAction;
        if (action != null)
        {
            action();
        }
    }

    private void updateDisplay()
    {
        bool hasGuild = Managers.Guild.PlayerHasGuild;
        Badge.gameObject.SetActive(hasGuild);
        NoGuildIcon.SetActive(!hasGuild);
        if (hasGuild)
        {
            Badge.SetSprite(Managers.Guild.GetIcon(Managers.Guild.Guild.Icon).Name);
        }
    }
}
