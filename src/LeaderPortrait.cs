/*
 * Represents a leader in combat as an ICombatEntity: a full-size portrait that can change
 * expression, plus an optional health bar. initialize loads the card, base health and image names.
 * Combat status entries keyed by StatusFlag set health and MaxHealth. Each portrait load checks
 * the resulting sprite name. If it is not one of the requested images, the portrait falls back to
 * the sprite captured in Awake.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LeaderPortrait : MonoBehaviour, ICombatEntity {
	public tk2dSprite portrait;
	public tk2dUIProgressBar healthBar;

	public ServiceCombatCardMapData model { get; private set; }
	public LanviMex.Data.Card card { get; private set; }

	/// <summary>
	/// Each set starts a ValueTo coroutine on this component to move the bar toward the new value.
	/// </summary>
	public int health {
		get { return _health; }
		set {
			_health = value;
			if (healthBar != null) {
				base.StartCoroutine(healthBar.ValueTo(_health,1.0f,0.1f));
			}
		}
	}
	public int MaxHealth { 
		get { return _maxHealth; }
		set {
			_maxHealth = value; 
			if (healthBar != null) {
				healthBar.MaxValue = _maxHealth;
			}
		}
	}
	public Dictionary<string, ServiceCombatStatusData> CombatStatus { get; private set; }

	private int _health;
	private int _maxHealth;
	private string defaultImageName;
	private string victoryImageName;
	private string defeatImageName;
	/// <summary>
	/// Sprite the portrait showed at Awake, used when a requested image fails to appear.
	/// </summary>
	private tk2dSpriteCollectionData fallbackSpriteCollection;
	private string fallbackImageName;


	void Awake() {
		if (portrait == null) {
			portrait = this.GetComponent<tk2dSprite>();
		}
		this.fallbackSpriteCollection = this.portrait.Collection;
		this.fallbackImageName = portrait.CurrentSprite.name;
	}

	/// <summary>
	/// StopAllCoroutines cancels an earlier delayed revert, and also any health bar animation
	/// started by the health setter.
	/// </summary>
	public void playAnimation(string animName, float duration = 0.0f) {
		StopAllCoroutines();
		StartCoroutine(showAnimation(animName, duration));
	}

	private IEnumerator showAnimation(string animName, float duration) {
		List<string> imageNameList = new List<string>();
		// "happy" shows the victory image and plays the happy sound. "hurt" shows the defeat image
		// silently. "dead" shows the defeat image and plays the sad sound. Any other name shows
		// the default image. The default image comes second in each list so the load can fall back
		// to it.
		switch (animName) {
		case "happy":
			imageNameList.Add(this.victoryImageName);
			imageNameList.Add(this.defaultImageName);
			LanviMex.Utils.SpriteUtils.SetSprite(this.portrait, imageNameList, this.card.BundleID, "LeadersBosses", delegate(tk2dBaseSprite a) {
				if (!imageNameList.Contains(this.portrait.CurrentSprite.name)) {
					this.portrait.SetSprite(this.fallbackSpriteCollection, this.fallbackImageName);
				}
			});
			Managers.Audio.PlaySound(this.card.LeaderHappySound);
			break;
		case "hurt":
			imageNameList.Add(this.defeatImageName);
			imageNameList.Add(this.defaultImageName);
			LanviMex.Utils.SpriteUtils.SetSprite(this.portrait, imageNameList, this.card.BundleID, "LeadersBosses", delegate(tk2dBaseSprite a) {
				if (!imageNameList.Contains(this.portrait.CurrentSprite.name)) {
					this.portrait.SetSprite(this.fallbackSpriteCollection, this.fallbackImageName);
				}
			});
			break;
		case "dead":
			imageNameList.Add(this.defeatImageName);
			imageNameList.Add(this.defaultImageName);
			LanviMex.Utils.SpriteUtils.SetSprite(this.portrait, imageNameList, this.card.BundleID, "LeadersBosses", delegate(tk2dBaseSprite a) {
				if (!imageNameList.Contains(this.portrait.CurrentSprite.name)) {
					this.portrait.SetSprite(this.fallbackSpriteCollection, this.fallbackImageName);
				}
			});
			Managers.Audio.PlaySound(this.card.LeaderSadSound);
			break;
		default:
			LanviMex.Utils.SpriteUtils.SetSprite(this.portrait, this.defaultImageName, this.card.BundleID, "LeadersBosses", delegate(tk2dBaseSprite a) {
				if (this.portrait.CurrentSprite.name != this.defaultImageName) {
					this.portrait.SetSprite(this.fallbackSpriteCollection, this.fallbackImageName);
				}
			});
			break;
		}
		// A positive duration returns the portrait to the default image afterwards; otherwise the
		// expression stays.
		if (duration > 0.0f) {
			yield return new WaitForSeconds(duration);
			LanviMex.Utils.SpriteUtils.SetSprite(this.portrait, this.defaultImageName, this.card.BundleID, "LeadersBosses", delegate(tk2dBaseSprite a) {
				if (this.portrait.CurrentSprite.name != this.defaultImageName) {
					this.portrait.SetSprite(this.fallbackSpriteCollection, this.fallbackImageName);
				}
			});
		}
	}

	/// <summary>
	/// The bar is filled directly first. MaxHealth is then set before health, so the bar's maximum
	/// is in place before the health animation starts.
	/// </summary>
	public void initialize(ServiceCombatCardMapData playerModel) {
		this.model = playerModel;
		this.card = Managers.Card.GetCardByID(this.model.CardID);
		if (this.healthBar != null) {
			healthBar.MaxValue = this.model.BaseStats.Health;
			healthBar.Value = this.model.BaseStats.Health;
		}
		this.MaxHealth = this.model.BaseStats.Health; 
		this.health = this.model.BaseStats.Health;
		this.defaultImageName = card.LeaderPictureFull;
		this.victoryImageName = card.LeaderPictureVictoryFull;
		this.defeatImageName = card.LeaderPictureDefeatFull;
		LanviMex.Utils.SpriteUtils.SetSprite(this.portrait, this.defaultImageName, this.card.BundleID, "LeadersBosses", delegate(tk2dBaseSprite a) {
			if (this.portrait.CurrentSprite.name != this.defaultImageName) {
				this.portrait.SetSprite(this.fallbackSpriteCollection, this.fallbackImageName);
			}
		});
	}

	/// <summary>
	/// ToDictionary throws on two entries with the same StatusFlag. A null list clears all status,
	/// so health falls back as described in GetCombatStatus.
	/// </summary>
	public void SetCombatStatus(List<ServiceCombatStatusData> status) {
		if (status == null) {
			this.CombatStatus = null;
		} else {
			this.CombatStatus = status.ToDictionary(x => x.StatusFlag, y => y);
		}

		this.health = this.GetCombatStatus("health");
		this.MaxHealth = this.GetCombatStatus("base_health");
	}

	/// <summary>
	/// Adds or replaces one entry, then recomputes health and MaxHealth from the whole set.
	/// </summary>
	public void SetCombatStatus(string StatusFlag, int StatusValue, string StatusString = "") {
		if (this.CombatStatus == null) {
			this.CombatStatus = new Dictionary<string, ServiceCombatStatusData>();
		}

		this.CombatStatus[StatusFlag] = new ServiceCombatStatusData(this.model.CardUID, StatusFlag, StatusValue, StatusString);
		this.health = this.GetCombatStatus("health");
		this.MaxHealth = this.GetCombatStatus("base_health");
	}

	/// <summary>
	/// Returns a new empty list rather than null when no status is stored.
	/// </summary>
	public List<ServiceCombatStatusData> GetCombatStatusList() {
		List<ServiceCombatStatusData> statusList = new List<ServiceCombatStatusData>();
		if (this.CombatStatus == null) {
			return statusList;
		}
		
		return this.CombatStatus.Values.ToList();
	}

	/// <summary>
	/// A missing "health" falls back to "base_health", and a missing "base_health" to MaxHealth;
	/// any other missing flag reads 0. With only base_health 30 stored, "health" returns 30.
	/// </summary>
	public int GetCombatStatus(string StatusFlag, string StatusString = "") {
		if (this.CombatStatus == null || !this.CombatStatus.ContainsKey(StatusFlag)) {
			if (StatusFlag == "health") {
				return this.GetCombatStatus("base_health", StatusString);
			} else if (StatusFlag == "base_health") {
				return this.MaxHealth;
			} else {
				return 0;
			}
		}

		return this.CombatStatus[StatusFlag].StatusValue;
	}
}
