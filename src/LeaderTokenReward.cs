/*
 * Shows the XP a leader earned as a reward tile, with portrait, icon, "+N" text and a lock
 * overlay. init works out the level and XP before the gain and starts the progress bar there.
 * AnimateRoutine then moves the bar to the stored new level and XP. Lock state comes from whether
 * the deck holds an unlocked record for the card.
 */
using UnityEngine;
using System.Collections;
using LanviMex.Data;

public class LeaderTokenReward : MonoBehaviour {
	public HeroXPProgressBar Progress;
	public tk2dSprite LeaderPicture;
	public tk2dSprite LeaderIcon;
	public GameObject Lock;
	public TMPro.TextMeshPro Text;
	public TMPro.TextMeshPro LockMessageText;

	private int _xp;
	private int _oldLevel;
	private int _oldXP;
	private int _newLevel;
	private int _newXP;
	private ServiceDeckCommanderData _leaderData;
	private bool isLocked;

	public ServiceDeckCommanderData LeaderData {
		get { return _leaderData; }
	}

	/// <summary>
	/// Applies the isLocked value set by init again to the lock object and icon shader.
	/// </summary>
	void Start() {
		if (Lock != null) {
			Lock.SetActive(isLocked);
		}
		if (isLocked && LeaderIcon != null) {
			LanviMex.Utils.ScreenUtil.SetGreyShader(LeaderIcon.GetComponent<MeshRenderer>());
		}
	}

	/// <summary>
	/// Wraps a bare card as a level-1 record whose total XP is the gained amount.
	/// </summary>
	public void init(Card leaderData, int xp) {
		ServiceDeckCommanderData fauxLeaderData = new ServiceDeckCommanderData();
		fauxLeaderData.CardID = leaderData.ID;
		fauxLeaderData.Level = 1;
		fauxLeaderData.XP = xp;

		init(fauxLeaderData, xp);
	}

	public void init(ServiceDeckCommanderData leaderData, int xp) {
		if (this.Text != null) {
			// The "+N" text appears only for gains above 1.
			Text.text = (xp > 1) ? "+" + xp : string.Empty;
		}
		this._leaderData = leaderData;
		this._newLevel = _leaderData.Level;
		this._newXP = _leaderData.XP;
		this._oldXP = _newXP - xp;
		this._oldLevel = this._newLevel;

		// When the gain exceeds the XP in the current level, lower levels are walked down, adding
		// each level's max XP until the total reaches that level's base XP. For example, level 3
		// with 10 XP and a gain of 50 starts at -40. If level 2's max XP were 100, old XP becomes
		// 60 at level 2.
		if (_oldXP < 0) {
			for (int i = _newLevel - 1; i > 0; i--) {
				_oldXP = _oldXP + Managers.Card.CommanderLevelMaxXP(i);
				_oldLevel = i;
				if (_oldXP >= Managers.Card.CommanderLevelBaseXP(i)) {
					break;
				}
			}
		}
		if (this.Progress != null) {
			this.Progress.Init(this._oldLevel, this._oldXP, Managers.Card.GetCardByID(leaderData.CardID).MaxLevel);
		}

		Managers.Sprite.LoadSprite<tk2dSprite>(this.LeaderPicture, this._leaderData.BaseCard.LeaderPictureToken, this._leaderData.BaseCard.BundleID);
		if (this.LeaderIcon != null) {
			Managers.Sprite.LoadSprite<tk2dSprite>(this.LeaderIcon, this._leaderData.BaseCard.LeaderPictureHUD, this._leaderData.BaseCard.BundleID);
		}

		ServiceCommanderUnlockData unlockData = Managers.Card.GetCommanderUnlockData(leaderData.CardID);
		ServiceDeckCommanderData deckCommanderData = Managers.Deck.GetCommander(leaderData.CardID);
		// Locked when the deck has no record for the card or the record is not unlocked.
		// Reward-only unlocks hide the lock message.
		isLocked = (deckCommanderData == null || !deckCommanderData.IsUnlocked);
		if (isLocked) {
			if (this.Lock != null) {
				this.Lock.SetActive(true);
			}
			if (this.LockMessageText != null) {
				this.LockMessageText.gameObject.SetActive(!unlockData.IsReward);
			}
			if (this.LeaderIcon != null) {
				LanviMex.Utils.ScreenUtil.SetGreyShader(LeaderIcon.GetComponent<MeshRenderer>());
			}
		} else {
			if (this.Lock != null) {
				this.Lock.SetActive(false);
			}
			if (this.LockMessageText != null) {
				this.LockMessageText.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Animates from the state given to Progress.Init toward the new level and XP, so init must run
	/// first.
	/// </summary>
	public IEnumerator AnimateRoutine() {
		yield return StartCoroutine(Progress.ValueTo(_newLevel, _newXP));
	}
}
