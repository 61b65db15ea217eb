/*
 * Shows one leader card as a portrait on an island backdrop, with level and name frames, a lock
 * overlay and an optional fight-pose prefab. Init fills everything from a Card and starts the
 * portrait load through SpriteUtils. That load finishes in a callback, which sizes the UIItem's
 * BoxCollider to the portrait, reapplies the grey shader if the card is locked, and can swap in
 * the fight pose. SetLocked reads unlockData, which Init sets only for a non-null card, so
 * IsLocked and SetLockedMessage should follow Init. ShowExpression is a coroutine that briefly
 * swaps the portrait to a victory or defeat image.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LanviMex.Data;

public class LeaderIsland : MonoBehaviour {
	/// <summary>
	/// Picks which image ShowExpression tries first; idle falls to the default branch and uses the
	/// plain dialog image.
	/// </summary>
	public enum Expression {
		idle,
		victory,
		defeat
	}

	public tk2dSprite Portrait;
	public AssetPrefab FightPose;
	public tk2dSprite Island;
	public TMPro.TextMeshPro LevelText;
	public tk2dSprite LevelFrame;

	public TMPro.TextMeshPro NameText;
	public tk2dSlicedSprite NameFrame;

	public TMPro.TextMeshPro UnlockText;
	public tk2dSlicedSprite UnlockFrame;
	public PVPTierBar LockedReq;

	public tk2dSprite XPIcon;
	public tk2dUIItem UIItem;
	/// <summary>
	/// When true, Init prefers the flipped dialog image and LoadFightPose uses
	/// FightPoseAssetFlipped.
	/// </summary>
	public bool Flipped;
	public bool ShowFightPose;

	/// <summary>
	/// Set only when Init receives a card; replaced by a default-constructed instance when the
	/// manager has no unlock data, so SetLocked can read it.
	/// </summary>
	public ServiceCommanderUnlockData unlockData { get; private set; }
	public Card model { get; private set; }
	public int level { get; private set; }
	public int uid { get; private set; }
	/// <summary>
	/// Suffix of the "character_island_N" sprite; Init turns 0 into a random value.
	/// </summary>
	public int island { get; private set; }

	public bool IsLocked {
		get { return _isLocked; }
		set { SetLocked(value); }
	}

	private bool _isLocked;
	private System.Action _OnClick;
	private System.Action _OnDown;
	private System.Action _OnUp;
	/// <summary>
	/// Collection Portrait had at Awake; Init draws the placeholder from it when no card is given,
	/// because card images come from the LeadersBosses loads.
	/// </summary>
	private tk2dSpriteCollectionData _originalSpriteCollection;

	void Awake() {
		this._originalSpriteCollection = Portrait.Collection;
	}

	public void Init(Card c, int l = 1,  int i = 0) {
		model = c;
		level = l;
		// Stays -1 until UpdateUID assigns an owned unit index.
		uid = -1;
		island = i;

		LevelText.text = level.ToString();
		if (NameText != null) {
			NameText.text = (model != null) ? model.Name : string.Empty;
		}
		if (NameFrame != null) {
			NameFrame.gameObject.SetActive(model != null);
		}
		if (LevelFrame != null) {
			LevelFrame.gameObject.SetActive(model != null);
		}

		// The int overload of Random.Range excludes its upper bound, so this picks 1, 2 or 3.
		if( island == 0 ) {
			island = Random.Range( 1, 4 );
		}
		Island.SetSprite( "character_island_" + island );

		// ForceMeshUpdate makes textInfo describe the new name before it is measured. Width is
		// (left margin + right margin + first line length) * 100, never below 159; margins 0.1 +
		// 0.1 and length 2.0 give 220, while length 1.0 gives 120 and is raised to 159.
		if (Island.gameObject.activeSelf && NameText != null) {
			NameText.ForceMeshUpdate();
			float w = (NameText.textContainer.margins.x + NameText.textContainer.margins.z + NameText.textInfo.lineInfo[0].length) * 100;

			if (NameFrame != null) {
				NameFrame.dimensions = new Vector2(Mathf.Max(w, 159.0f), NameFrame.dimensions.y);
			}
		}

		// Looks for the click item on Portrait first, then on its parent; the collider updates
		// below read UIItem.
		if (UIItem == null) {
			if (Portrait.GetComponent<tk2dUIItem>() != null) {
				UIItem = Portrait.GetComponent<tk2dUIItem>();
			} else if (Portrait.transform.parent.GetComponent<tk2dUIItem>() != null) {
				UIItem = Portrait.transform.parent.GetComponent<tk2dUIItem>();
			}
		}

		// Starts from the plain portrait; the load callback may hand over to the fight pose later.
		Portrait.gameObject.SetActive(true);
		if (FightPose != null) {
			FightPose.gameObject.SetActive(false);
		}
		string imageName = (model != null) ? model.LeaderPictureDialog : "placeholder_dialog";
		string flippedPortraitImageName = (model != null) ? model.LeaderPictureDialogFlipped : "placeholder_dialog";;
		int bundleID = (model != null) ? model.BundleID : 0;
		// With no card the placeholder is set at once from the original collection, so the
		// collider can be fitted immediately instead of in a callback.
		if (model == null) {
			Portrait.SetSprite(this._originalSpriteCollection, imageName);
			UIItem.GetComponent<BoxCollider>().center = Portrait.GetBounds().center;
			UIItem.GetComponent<BoxCollider>().size = Portrait.GetBounds().size;
		} else if (Flipped) {
			// Tries the flipped art first, then the normal art. In the callback FlipX is true only
			// when the normal art loaded, so it is mirrored; when the flipped art loaded it is
			// drawn as is.
			List<string> imageNames = new List<string>();
			imageNames.Add(flippedPortraitImageName);
			imageNames.Add(imageName);
			LanviMex.Utils.SpriteUtils.SetSprite(Portrait, imageNames, bundleID, "LeadersBosses", delegate(tk2dBaseSprite x) {
				// Portrait bounds are only final once the sprite is set, so the collider is fitted
				// here.
				UIItem.GetComponent<BoxCollider>().center = Portrait.GetBounds().center;
				UIItem.GetComponent<BoxCollider>().size = Portrait.GetBounds().size;

				Portrait.FlipX = x.CurrentSprite.name != flippedPortraitImageName;

				// IsLocked may have been set before the load finished, so the grey shader is
				// applied again once the sprite is in place.
				if (IsLocked) {
					LanviMex.Utils.ScreenUtil.SetGreyShader(Portrait.GetComponent<MeshRenderer>());
				}

				if (ShowFightPose) {
					LoadFightPose();
				}
			});
		} else {
			LanviMex.Utils.SpriteUtils.SetSprite(Portrait, imageName, bundleID, "LeadersBosses", delegate(tk2dBaseSprite x) {
				UIItem.GetComponent<BoxCollider>().center = Portrait.GetBounds().center;
				UIItem.GetComponent<BoxCollider>().size = Portrait.GetBounds().size;
				Portrait.FlipX = false;

				if (IsLocked) {
					LanviMex.Utils.ScreenUtil.SetGreyShader(Portrait.GetComponent<MeshRenderer>());
				}

				if (ShowFightPose) {
					LoadFightPose();
				}
			});
		}

		if (model != null) {
			LanviMex.Utils.SpriteUtils.SetSprite(XPIcon, model.LeaderPictureTokenSmall, bundleID, "LeadersBosses", delegate(tk2dBaseSprite x) {
				if (IsLocked) {
					LanviMex.Utils.ScreenUtil.SetGreyShader(XPIcon.GetComponent<MeshRenderer>());
				}
			});
			unlockData = Managers.Card.GetCommanderUnlockData(model.ID);
			if (unlockData == null) {
				unlockData = new ServiceCommanderUnlockData();
			}
		}
		if (UnlockFrame != null) {
			UnlockFrame.gameObject.SetActive(false);
		}

		// Stops coroutines running on this component, such as a pending ShowExpression revert, so
		// they cannot overwrite the portrait just set.
		StopAllCoroutines();
	}

	public void UpdateLevel(int l) {
		level = l;
		LevelText.text = level.ToString();
	}

	public void UpdateUID(int id) {
		uid = id;
	}

	/// <summary>
	/// Tries the expression image, then the plain dialog image, then the placeholder. It returns at
	/// once if the first choice is already showing and reads model, so Init must have been given a
	/// card. With duration 0 or less the expression stays. Otherwise the plain image comes back
	/// after the wait and, with ShowFightPose, the fight pose is shown again.
	/// </summary>
	public IEnumerator ShowExpression(Expression expression, float duration = 2.0f) {
		List<string> imageNames = new List<string>();
		switch(expression) {
		case Expression.defeat:
			imageNames.Add(model.LeaderPictureDefeatDialog);
			imageNames.Add(model.LeaderPictureDialog);
			break;
		case Expression.victory:
			imageNames.Add(model.LeaderPictureVictoryDialog);
			imageNames.Add(model.LeaderPictureDialog);
			break;
		default:
			imageNames.Add(model.LeaderPictureDialog);
			break;
		}
		imageNames.Add("placeholder_dialog");
		if (imageNames[0] == Portrait.CurrentSprite.name) {
			yield break;
		}

		// The expression is drawn on Portrait, so the fight pose is hidden while it shows.
		if (ShowFightPose) {
			Portrait.gameObject.SetActive(true);
			FightPose.gameObject.SetActive(false);
		}
		LanviMex.Utils.SpriteUtils.SetSprite(Portrait, imageNames);

		if (IsLocked) {
			LanviMex.Utils.ScreenUtil.SetGreyShader(Portrait.GetComponent<MeshRenderer>());
		}

		if (duration > 0.0f) {
			yield return new WaitForSeconds(duration);
			LanviMex.Utils.SpriteUtils.SetSprite(Portrait, model.LeaderPictureDialog, model.BundleID, "LeadersBosses", delegate (tk2dBaseSprite x) {
				if (IsLocked) {
					LanviMex.Utils.ScreenUtil.SetGreyShader(Portrait.GetComponent<MeshRenderer>());
				}
			});

			if (ShowFightPose) {
				Portrait.gameObject.SetActive(false);
				FightPose.gameObject.SetActive(true);
			}
		}
	}

	public void SetOnClick(System.Action callback) {
		this._OnClick = callback;
	}

	public void OnClick() {
		if (this._OnClick != null) {
			this._OnClick();
		}
	}

	public void SetOnDown(System.Action callback) {
		this._OnDown = callback;
	}

	public void OnDown() {
		if (this._OnDown != null) {
			this._OnDown();
		}
	}

	public void SetOnUp(System.Action callback) {
		this._OnUp = callback;
	}

	public void OnUp() {
		if (this._OnUp != null) {
			this._OnUp();
		}
	}

	/// <summary>
	/// Grey shader when locked, blend shader when unlocked, on both portrait and XP icon. For
	/// reward-only unlocks the plate, trophy and tier text are hidden. Rank data is fetched for at
	/// least level 1, so a requirement of 0 looks up rank 1 while the bar still receives 0.
	/// </summary>
	private void SetLocked(bool locked) {
		this._isLocked = locked;

		if (IsLocked) {
			LanviMex.Utils.ScreenUtil.SetGreyShader(Portrait.GetComponent<MeshRenderer>());
			LanviMex.Utils.ScreenUtil.SetGreyShader(XPIcon.GetComponent<MeshRenderer>());

			if (LockedReq != null) {
				LockedReq.gameObject.SetActive(true);
				LockedReq.FrontPlate.gameObject.SetActive(!unlockData.IsReward);
				LockedReq.TrophyIcon.gameObject.SetActive(!unlockData.IsReward);
				LockedReq.TierText.gameObject.SetActive(!unlockData.IsReward);
				ServicePVPLevelData rank = Managers.Arena.GetRankData(Mathf.Max(unlockData.PVPLevelReq, 1));
				LockedReq.initialize(rank, unlockData.PVPLevelReq);
			}
		} else {
			LanviMex.Utils.ScreenUtil.SetBlendShader(Portrait.GetComponent<MeshRenderer>());
			LanviMex.Utils.ScreenUtil.SetBlendShader(XPIcon.GetComponent<MeshRenderer>());

			if (LockedReq != null) {
				LockedReq.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// An empty message changes nothing. Otherwise the name and level frames give way to the unlock
	/// frame. Init hides UnlockFrame again, so this must come after Init.
	/// </summary>
	public void SetLockedMessage(string message) {
		if (message != string.Empty) {
			if (NameFrame != null) {
				NameFrame.gameObject.SetActive(false);
			}

			LevelFrame.gameObject.SetActive(false);
			UnlockFrame.gameObject.SetActive(true);
			UnlockText.text = message;
		}
	}

	/// <summary>
	/// Does nothing without a card, a FightPose holder, or a pose asset for the current
	/// orientation. The collider is fitted to the portrait before the swap. The callback shows the
	/// pose only when an object arrived and otherwise keeps the portrait.
	/// </summary>
	void LoadFightPose() {
		if (model == null) {
			return;
		}
		if (FightPose == null) {
			return;
		}
		if (!Flipped && model.FightPoseAsset == null) {
			return;
		}
		if (Flipped && model.FightPoseAssetFlipped == null) {
			return;
		}

		UIItem.GetComponent<BoxCollider>().center = Portrait.GetBounds().center;
		UIItem.GetComponent<BoxCollider>().size = Portrait.GetBounds().size;

		FightPose.SetCallback(delegate (GameObject go) {
			if (go != null) {
				Portrait.gameObject.SetActive(false);
				FightPose.gameObject.SetActive(true);
			} else {
				Portrait.gameObject.SetActive(true);
				FightPose.gameObject.SetActive(false);
			}
		});

		FightPose.LoadAsset(Flipped ? model.FightPoseAssetFlipped : model.FightPoseAsset, "Prefabs/", "Prefabs/LoadWheel");
	}
}
