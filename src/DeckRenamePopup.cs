/*
 * Renames a deck. Init loads the deck by ID and fills the input with its current name; OnRename
 * sends the typed name.
 */
using UnityEngine;
using static DorvaDex.AbstractManagers;

public class DeckRenamePopup : Popup
{
    public tk2dUITextInput TextInput;

    private ServiceDeckData _deckData;

    public DeckRenamePopup Init(int deckID)
    {
        base.Init();

        _deckData = Managers.Deck.GetDeckByID(deckID);
        TextInput.emptyDisplayText = _deckData.Name;
        TextInput.Text = _deckData.Name;

        return this;
    }

    public void OnRename()
    {
        LoadingPopup loading = Managers.Popup.Loading(string.Empty);
        // Both the loading popup and this popup close in the callback, whatever the response
        // holds.
        Managers.Deck.SetDeckName(_deckData.DeckID, TextInput.Text, delegate(SetDeckResponse x)
        {
            loading.Hide();
            Hide();
        });
    }
}
