/*
 * Draws one island on the siege map from a ServiceSiegeLocationData: terrain, battleground-effect
 * icon, health bar and animator states. Awake caches the Animator, which SetHere, SetVictory and
 * SetDefeat all drive, so Awake must run before any of them. Init then sets those states from the
 * island's health and its side.
 */
using TMPro;
using UnityEngine;


public class GuildSiegeIsland : MonoBehaviour {
    public tk2dSprite IslandSprite;
    public tk2dSprite BGESprite;
    public tk2dUIProgressBar Progress;
    public GameObject BonusPoints;
    public TextMeshPro BonusPointsText;

    private Animator _animator;

    #region Unity Methods

    private void Awake() {
        _animator = GetComponent<Animator>();
    }

    #endregion

    public ServiceSiegeLocationData LocationData { get; private set; }
    public bool IsOpponent { get; private set; }

    public void SetHere(bool isHere) {
        _animator.SetBool("youAreHere", isHere);
    }

    /// <summary>
    /// Victory and defeat each clear the other flag, so these methods never leave both set on the
    /// animator.
    /// </summary>
    public void SetVictory() {
        _animator.SetBool("defeat", false);
        _animator.SetBool("victory", true);
    }
    
    public void SetDefeat() {
        _animator.SetBool("victory", false);
        _animator.SetBool("defeat", true);
    }

    public void Init(ServiceSiegeLocationData data, bool isOpponent, bool isPrep) {
        LocationData = data;
        IsOpponent = isOpponent;

        IslandSprite.SetSprite(data.Island.Terrain);

        BonusPoints.gameObject.SetActive(false);

        ServiceCombatBattlegroundEffectData bge = Managers.Combat.GetBattlegroundEffect(data.Island.BattlegroundID);
        if (bge != null) {
            BGESprite.gameObject.SetActive(true);
            Managers.Sprite.LoadSprite(BGESprite, bge.Asset.assetName, bge.Asset.assetBundleID);
        } else {
            BGESprite.gameObject.SetActive(false);
        }

        Progress.MaxValue = data.MaxHealth;
        Progress.Value = data.Health;
        
        // A destroyed island outside prep plays defeat; on the opponent's side it also shows its
        // bonus points, so BonusPoints of 25 reads +25.
        if(data.Health == 0 && !isPrep) {
            if (isOpponent) {
                BonusPoints.gameObject.SetActive(true);
                BonusPointsText.SetText("+" + data.BonusPoints);

                SetDefeat();
            } else {
                SetDefeat();
            }
        }

        // Only the player's own islands mark where the player stands, by finding the local user
        // among the defenders.
        if (!isOpponent) {
            bool isHere = false;
            foreach(ServiceGuildMemberData member in data.Defenders) {
                if(member.UserID == Managers.Player.UserID) {
                    isHere = true;
                    break;
                }
            }
            SetHere(isHere);
        }
    }
}
