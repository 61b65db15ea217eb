using System;
using TMPro;
using UnityEngine;

/// <summary>
/// One deck in the deck picker: its name, leader and card count. The rename button shows only
/// where decks may be edited.
/// </summary>
public class DeckEntry : MonoBehaviour
{
    public TextMeshPro NameText;
    public TextMeshPro CardCountText;
    public LeaderCardSmall Leader;
    public GameObject SelectedFrame;
    public GameObject RenameButton;

    private Action _OnTap;
    private Action _OnRename;

    public ServiceDeckData Model { get; private set; }

    public bool IsSelected
    {
        get { return SelectedFrame.activeSelf; }
        set { SelectedFrame.SetActive(value); }
    }

    /// <summary>
    /// The count reads like "12/15", against the deck's card limit.
    /// </summary>
    public void initialize(ServiceDeckData deck, bool isEditable)
    {
        Model = deck;
        NameText.text = deck.Name;
        CardCountText.text = Managers.Deck.getNumDeckCards(deck.DeckID) + "/" + Managers.Deck.MaxDeckCards;

        ServiceDeckCommanderData commander = Managers.Deck.GetDeckCommander(deck.DeckID);
        Leader.gameObject.SetActive(commander != null);
        if (commander != null)
        {
            Leader.Init(commander.BaseCard, commander.Level);
        }

        RenameButton.SetActive(isEditable);
        IsSelected = false;
    }

    public void SetOnTap(Action onTap)
    {
        _OnTap = onTap;
    }

    public void SetOnRename(Action onRename)
    {
        _OnRename = onRename;
    }

    public void OnTap()
    {
        if (_OnTap != null)
        {
            _OnTap();
        }
    }

    public void OnRename()
    {
        if (_OnRename != null)
        {
            _OnRename();
        }
    }
}
