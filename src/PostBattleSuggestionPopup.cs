/*
 * Shows a post-battle popup that points the player to another screen, with a speaker portrait, a
 * message, a line of character dialog and one action button. One Init fills everything from server
 * guide data and sets a callback that opens that guide's quest. The other Init takes an action
 * name, fills the five dialog lists and picks a random line, a portrait and a message for that
 * action. Both overloads route the button click to OnAction, which runs whatever callback
 * setOnAction stored and then hides the popup unless DontHideOnAction was set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TMPro;

using LanviMex.Data;
using LanviMex.Utils;

public class PostBattleSuggestionPopup : Popup {

	public tk2dUIItem ActionButton;
	public TextMeshPro CharacterText;
	public TextMeshPro Message;

	public TextMeshPro[] ActionTexts;
	public Transform Island;
	public tk2dSprite Speaker;

	public tk2dSlicedSprite Panel;
	public tk2dUILayout Frame;
    /// <summary>
    /// Callback run by OnAction on each click. It stays null after the action-name Init unless a
    /// caller sets it, so the click then only hides the popup.
    /// </summary>
    private Action<PostBattleSuggestionPopup> _OnAction;

	/// <summary>
	/// When true, the popup stays open after the button is clicked. Only the action-name Init
	/// writes it, so after the guide-data Init it keeps its previous value, which is false at
	/// start.
	/// </summary>
	private bool DontHideOnAction = false;

	/// <summary>
	/// Dialog lines per action, five in each list. initCharacterText fills them and the action-name
	/// Init reads them with a random index.
	/// </summary>
	List<string> _shop = new List<string> ();
	List<string> _arena = new List<string> ();
	List<string> _upgrade = new List<string>();
	List<string> _research = new List<string> ();
	List<string> _editdeck = new List<string>();

	public PostBattleSuggestionPopup Init( ServicePostBattleGuideData data )
	{
		base.Init ();
        // The portrait sprite name is the character id with "_dialog" appended, loaded further
        // down from the guide's own bundle.
        string spriteName = data.Character + "_dialog";

        Island.localPosition = new Vector3(-1.6f, -5.75f, -0.1f);

        // Localization keys end with the guide's ID, so ID 12 looks up
        // "PostBattleSuggestion_Desc_12", "PostBattleSuggestion_Character_12" and
        // "PostBattleSuggestion_Button_12".
        Message.text = LocalizationUtil.LocalizeMessage(data.Description, "PostBattleSuggestion_Desc_" + data.ID);
        CharacterText.text = LocalizationUtil.LocalizeMessage(data.CharacterText, "PostBattleSuggestion_Character_" + data.ID);

        // The island ends at y -4.75, the same raised height the Shop case uses in the other Init.
        Island.localPosition = new Vector3(-1.6f, -4.75f, -0.1f);

        foreach (TextMeshPro t in ActionTexts) {
            t.text = LocalizationUtil.LocalizeMessage(data.ButtonText, "PostBattleSuggestion_Button_" + data.ID);
		}

        Managers.Sprite.LoadSprite<tk2dSprite>(Speaker, spriteName, data.CharacterBundleId);

        // The click handler reads _OnAction only when clicked, so the quest callback set just
        // after this line still applies.
        ActionButton.OnClick += OnAction;
        setOnAction((PostBattleSuggestionPopup a) =>
        {
            // data is captured by the closure, so the click opens the quest of the guide this
            // popup was built from.
            Managers.Achievement.GoToQuest(data);
        });

		return this;
	}

	public PostBattleSuggestionPopup Init( string Action, bool DontHideOnAction = false )
	{
		base.Init ();

		// Must run before the switch, which indexes into the lists this fills.
		initCharacterText();

		// Integer Random.Range excludes its upper bound, so index is 0, 1, 2 or 3.
		int index = UnityEngine.Random.Range(0,4);
        string character = string.Empty;

        // Default island height; only the Shop case raises it to -4.75.
        Island.localPosition = new Vector3(-1.6f, -5.75f, -0.1f);

		// An action name with no matching case leaves Message and CharacterText unchanged and
		// character stays empty.
		switch(Action) {
		case "Shop":
				Message.text = LocalizationUtil.getLocalizedString("Messages/Post Battle Shop Message", "You have enough coins to buy a pack of cards. Visit the shop to add to your deck.");
				CharacterText.text =  _shop[index];
                character = "tina_dialog";
                    Island.localPosition = new Vector3(-1.6f, -4.75f, -0.1f);
				break;
		case "Arena":
				Message.text = LocalizationUtil.getLocalizedString("Messages/Post Battle Arena Message", "You're out of energy, but you can always try your luck in the arena!");
				CharacterText.text =  _arena[index];
                character = "peter_dialog";
                break;
		case "Upgrade":
				Message.text = LocalizationUtil.getLocalizedString("Messages/Post Battle Upgrade Message", "You can upgrade your cards to make them more powerful. Give it a try!");
				CharacterText.text =  _upgrade[index];
                character = "stan_victory_dialog";
                break;
		case "Research":
				Message.text = LocalizationUtil.getLocalizedString("Messages/Post Battle Research Message", "You have research pods available. Go and research a powerful combo!");
				CharacterText.text =  _research[index];
                character = "bender_dialog";
                break;
        case "Edit Deck":
                Message.text = LocalizationUtil.getLocalizedString("Messages/Post Battle Edit Message", "Your deck could use a tune up. Stop by and choose which of your cards you would like to play with.");
                CharacterText.text = _editdeck[index];
                character = "stan_victory_dialog";
                break;
		}

        foreach (TextMeshPro t in ActionTexts) {
            // The button label key is "UI Text/" plus the action name, with the name itself as
            // fallback, so "Edit Deck" looks up "UI Text/Edit Deck".
            t.text = LocalizationUtil.getLocalizedString("UI Text/" + Action, Action);
		}

        // Unlike the guide-data Init, this picks a sprite by name from the speaker's current
        // collection without loading a bundle.
        Speaker.SetSprite(character);
        ActionButton.OnClick += OnAction;
		// Stored last; OnAction reads it on each click.
		this.DontHideOnAction = DontHideOnAction;

		return this;
	}

	/// <summary>
	/// Adds five localized lines to each action list, each with its English text as fallback. Order
	/// matters, because the random index in Init reads them by position.
	/// </summary>
	void initCharacterText() {
		_shop.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Shop Char. 1 Text", "Hey, why don't you turn around and buy some cards? I promise I won't look at your butt."));
		_shop.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Shop Char. 2 Text", "Come on and buy some new cards already, I want to see if you get Jimmy Jr."));
		_shop.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Shop Char. 3 Text", "There's nothing more romantic than buying cards."));
		_shop.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Shop Char. 4 Text", "While you're buying cards, I'll be down here on the floor dying."));
		_shop.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Shop Char. 5 Text", "Uuuuuhhhhhh. You could buy some cards or something."));

		_research.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Research Char. 1 Text", "...Or we could kill all humans."));
		_research.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Research Char. 2 Text", "Do it, or you're boned."));
		_research.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Research Char. 3 Text", "Get to work, skintube. I've got drinking to do."));
		_research.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Research Char. 4 Text", "Oh - Your - God!"));
		_research.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Research Char. 5 Text", "I'll bend, you blend."));

		_upgrade.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Upgrade Char. 1 Text", "I just took a look at your cards along side Hayley's resume and they're both as limp as Steve's wrists. Not gonna get the job done."));
		_upgrade.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Upgrade Char. 2 Text", "There comes a time in every card's life when they need to juice. That time for you is now. Upgrade your cards, sissy."));
		_upgrade.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Upgrade Char. 3 Text", "You're not packing heat you're packing lukewarm garbage!"));
		_upgrade.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Upgrade Char. 4 Text", "Sack up, sissyboy!  It's time to become a man!  Now let's see those nuts drop!"));
		_upgrade.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Upgrade Char. 5 Text", "Get these cards out of my sight until they can bench press their body weight!"));

		_arena.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Arena Char. 1 Text", "Are you chicken? Huh? Get it? I fight a chicken all the time. I'm quite famous for it, I really shouldn't have to explain this to you."));
		_arena.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Arena Char. 2 Text", "Two men enter! One man leaves! Metaphorically."));
		_arena.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Arena Char. 3 Text", "What we do in the arena echoes in eternity!"));
		_arena.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Arena Char. 4 Text", "I want you to hit me as hard as you can. Just not in the face...or body."));
		_arena.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Arena Char. 5 Text", "Ready your breakfast and eat hearty! For tonight we fight with cards!"));

		_editdeck.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Edit Char. 1 Text", "A strong deck is like propane. Beautiful, efficient, and clean burning."));
		_editdeck.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Edit Char. 2 Text", "Damn it, this deck just ain't right."));
		_editdeck.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Edit Char. 3 Text", "Stop being so gol dang immature and clean up your deck!"));
		_editdeck.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Edit Char. 4 Text", "If you're gonna keep talkin' the talk you need to start walkin' the walk."));
		_editdeck.Add(LocalizationUtil.getLocalizedString("Messages/Post Battle Edit Char. 5 Text", "If you're gonna do something wrong, then do it right!"));
	}

	/// <summary>
	/// Replaces any earlier callback; only one is kept.
	/// </summary>
	public void setOnAction( Action<PostBattleSuggestionPopup> callback )
	{
		_OnAction = callback;
	}

	/// <summary>
	/// Wired to the button's OnClick. The callback runs before Hide, so it can still read the
	/// popup's state.
	/// </summary>
	public void OnAction() {
		if( _OnAction != null ) {
			_OnAction (this);
		}

		if (!DontHideOnAction) {
			Hide ();
		}
	}
}
