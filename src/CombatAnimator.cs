/*
 * Plays the on-board animations for one combat action. CardAttackTween handles plain attacks
 * (skill ID "0") and PlaySkillEffect handles skills. Both hand work to CardHitTween,
 * PlaySkillEffectForTarget, CardEffect and StatusChange, which applies each card's new status
 * values from the action, then plays buff or debuff effects, number popups or a death fade. Most
 * work runs as coroutines on this MonoBehaviour, so callers yield on them to put actions in order.
 * All timing scales with the player's combat speed setting, either by dividing wait times or by
 * tagging tweens with a shared id whose timeScale OnCombatSpeedUpdated rewrites.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LanviMex.Data;
using DorvaDex;
using Log = DorvaDex.SLog;
using TMPro;
using UnityEngine;

public class CombatAnimator : MonoBehaviour {
    /// <summary>
    /// Depth values used when placing effects; the attack lift (-3) sits below the projectile and
    /// status popups (-2.5), which sit below card effects (-2). CardHitTween uses CARD_EFFECT_Z as
    /// an absolute z, while CardEffect and CardBlockTween add it to the card's own z.
    /// </summary>
    public const float CARD_EFFECT_Z = -2f;
    public const float CARD_EFFECT_PROJECTILE_Z = CARD_EFFECT_Z - 0.5f;
    public const float CARD_EFFECT_STATUS_Z = CARD_EFFECT_PROJECTILE_Z;
    public const float CARD_ATTACK_Z = -3f;

    /// <summary>
    /// Pairs the effect played when a status goes up with the one played when it goes down.
    /// </summary>
    class StatusChangeEffect {
        public ServiceCombatEffectData PositiveEffect { get; set; }
        public ServiceCombatEffectData NegativeEffect { get; set; }
    }

    /// <summary>
    /// Keyed by status flag; StatusChange picks PositiveEffect for a delta above zero and
    /// NegativeEffect below it. Any flag not listed here changes its value without playing an
    /// effect.
    /// </summary>
    private static readonly Dictionary<string, StatusChangeEffect> STATUS_CHANGE_EFFECTS = new Dictionary<string, StatusChangeEffect>() {
        { "health", new StatusChangeEffect() {
            PositiveEffect = new ServiceCombatEffectData("Buff_HP"),
            NegativeEffect = new ServiceCombatEffectData("Debuff_HP")
        } },
        { "attack", new StatusChangeEffect() {
            PositiveEffect = new ServiceCombatEffectData("Buff_Attack"),
            NegativeEffect = new ServiceCombatEffectData("Debuff_Attack")
        } }
    };

    public BoardView Board;
    public Transform CardsContainer;
    public Transform ScreenEffectContainer;

    public GameObject HealthStatusDisplayPrefab;
    public GameObject AttackStatusDisplayPrefab;
    public GameObject CardDeathPrefab;

    /// <summary>
    /// Filled in Awake from the two inspector prefabs; only "health" and "attack" changes get a
    /// floating number popup in StatusChange.
    /// </summary>
    Dictionary<string, GameObject> _statusDisplayPrefabs;
    /// <summary>
    /// Set by the asset callback started in Awake and instantiated by every CardHitTween, so a hit
    /// can only show sparks once that load has delivered its asset.
    /// </summary>
    GameObject _cardHitPrefab;

    /// <summary>
    /// Matches an effect's Animator playback rate to the combat speed setting; objects without an
    /// Animator on the root are left alone, even if a child has one.
    /// </summary>
    public static void ApplySpeed(GameObject obj) {
        if (obj.GetComponent<Animator>() != null) {
            obj.GetComponent<Animator>().speed = Managers.Player.CombatSpeedSetting;
        }
    }

    /// <summary>
    /// Rewrites the timeScale of every running or paused tween carrying
    /// BATTLE_SPEED_CONTROLLED_TWEEN_ID, so a speed change takes hold mid-animation. Tweens that
    /// were never tagged, and waits already handed out by CombatWait, keep the speed they started
    /// with.
    /// </summary>
    public static void OnCombatSpeedUpdated() {
        var tweens = Go.tweensWithId(BATTLE_SPEED_CONTROLLED_TWEEN_ID);
        if (tweens != null) {
            foreach (var tween in tweens) {
                if (tween.state == GoTweenState.Running || tween.state == GoTweenState.Paused) {
                    tween.timeScale = Managers.Player.CombatSpeedSetting;
                }
            }
        }
    }

    /// <summary>
    /// Converts a design-time duration into real seconds at the current speed; for example, 0.8 s
    /// at speed 2 becomes a 0.4 s wait. The value is read once, so a speed change during the wait
    /// does not affect it.
    /// </summary>
    public static WaitForSeconds CombatWait(float seconds) {
        return new WaitForSeconds(seconds / Managers.Player.CombatSpeedSetting);
    }

    /// <summary>
    /// Same scaling as CombatWait but returns the number, for comparisons against other scaled
    /// durations.
    /// </summary>
    public static float CombatTime(float seconds) {
        return seconds / Managers.Player.CombatSpeedSetting;
    }

    /// <summary>
    /// A tween that starts at the current combat speed and carries the shared id, so
    /// OnCombatSpeedUpdated can rescale it later.
    /// </summary>
    public class CombatGoTween : GoTween {
        public CombatGoTween(object target, float duration, GoTweenConfig config, System.Action<AbstractGoTween> onComplete = null) : base(target, duration, config, onComplete) {
            timeScale = Managers.Player.CombatSpeedSetting;
            id = BATTLE_SPEED_CONTROLLED_TWEEN_ID;
        }
    }

    /// <summary>
    /// Tags tweens, chains and flows that were not built as CombatGoTween, giving them the current
    /// speed and the shared id; returns the same object so it can be chained into
    /// waitForCompletion.
    /// </summary>
    public static AbstractGoTween UpdateTween(AbstractGoTween tween) {
        tween.timeScale = Managers.Player.CombatSpeedSetting;
        tween.id = BATTLE_SPEED_CONTROLLED_TWEEN_ID;
        return tween;
    }

    /// <summary>
    /// The shared id that links CombatGoTween, UpdateTween and OnCombatSpeedUpdated; any tween with
    /// this id is rescaled when the speed setting changes.
    /// </summary>
    const int BATTLE_SPEED_CONTROLLED_TWEEN_ID = 8888;

    #region Unity methods

    void Awake() {
        // Built here rather than in a field initializer because the inspector-assigned prefab
        // fields are needed to fill it.
        _statusDisplayPrefabs = new Dictionary<string, GameObject>() {
            { "health", HealthStatusDisplayPrefab },
            { "attack", AttackStatusDisplayPrefab },
        };

        // Store these as fields so they don't need to be loaded at runtime
        Managers.Assets.LoadAsset<GameObject>("CardHit", 1, (name, asset) => { _cardHitPrefab = asset; });
    }

    #endregion

    #region Card attacking animation

    /// <summary>
    /// Animates a basic attack: the attacker lifts to CARD_ATTACK_Z, backs off 0.5 units from the
    /// target, lunges to 0.5 short of it, optionally carries on to a trample card, then settles
    /// back. Hits and status changes start at the moment of contact and run alongside the return
    /// move.
    /// </summary>
    public IEnumerator CardAttackTween(ServiceCombatActionData action) {
        // Only the plain attack skill ID "0" is handled here; any other ID belongs to
        // PlaySkillEffect.
        if(action.SkillID != "0") {
            MilaNex.Fail("Cannot animate card attack for action with skill ID {0}", action.SkillID);
            yield break;
        }

        // Find the card that is attacking
        GameObject actor = Board.GetGameObjectByUID(action.CardUID);
        if(actor == null) {
            MilaNex.Fail("Unable to find attack animation actor with UID {0}", action.CardUID);
            yield break;
        }
        // Find the card that is being attacked
        GameObject target = Board.GetGameObjectByUID(action.Targets[0]);
        if(target == null) {
            MilaNex.Fail("Unable to find target for attack animation {0}", action.Targets[0]);
            yield break;
        }

        // Scroll the board to this card
        yield return Board.ScrollBoardToCard(actor);

        // The original local position is kept so the card can be put back exactly at the end,
        // including its normal z.
        Vector3 attackingCardOrigPos = actor.transform.localPosition;
        Vector3 attackStartPos = new Vector3(attackingCardOrigPos.x, attackingCardOrigPos.y, CARD_ATTACK_Z);

        // The card is raised to CARD_ATTACK_Z before the direction is measured, so the attack
        // moves happen in that layer.
        actor.transform.localPosition = attackStartPos;
        Vector3 attackDirection = Vector3.Normalize(target.transform.position - actor.transform.position);
        Vector3 MoveBackTargetAngle = new Vector3(0, 0, 30);
        Vector3 MoveBackTargetPos = actor.transform.position - (attackDirection * 0.5f);
        // Keeps the lifted z so the back-off moves only in x and y.
        MoveBackTargetPos = new Vector3(MoveBackTargetPos.x, MoveBackTargetPos.y, actor.transform.position.z);
        // Rotations are relative (the true flag). The three steps add up to zero (+30, then -70,
        // then +40), so the card ends at the angle it started with.
        GoTweenConfig moveBackConfig = new GoTweenConfig()
			.localEulerAngles(MoveBackTargetAngle, true)
			.position(MoveBackTargetPos, false)
				.setEaseType(GoEaseType.QuadOut);
		yield return new WaitForTween(new CombatGoTween(actor.transform, 0.2f, moveBackConfig));

        // Direction is measured again because the back-off moved the attacker.
        attackDirection = Vector3.Normalize(target.transform.position - actor.transform.position);
        Vector3 MoveForwardTargetAngle = new Vector3(0, 0, -70);
        Vector3 MoveForwardTargetPos = target.transform.position - (attackDirection * 0.5f);
        MoveForwardTargetPos = new Vector3(MoveForwardTargetPos.x, MoveForwardTargetPos.y, actor.transform.position.z);
        GoTweenConfig attackTweenConfig = new GoTweenConfig()
			.localEulerAngles(MoveForwardTargetAngle, true)
			.position(MoveForwardTargetPos, false)
				.setEaseType(GoEaseType.QuadIn);

		yield return new WaitForTween(new CombatGoTween(actor.transform, 0.2f, attackTweenConfig));

        // Started here without waiting, so the target reacts at the moment of contact while the
        // attacker keeps moving.
        var hitRoutine = StartCoroutine(CardHitTween(action, action.Targets[0]));
        var statusChangeRoutine = StartCoroutine(StatusChange(action, action.Targets[0]));
        Coroutine trampleHitRoutine = null;
        Coroutine trampleStatusChangeRoutine = null;
        // With trample, the attacker slides on to stop 0.5 units short of the second card, which
        // then gets its own hit and status routines.
        if (action.Trample > 0) {
            GameObject trampleTarget = Board.GetGameObjectByUID(action.TrampleCardUID);
            // Uses the attacker's z so the trample slide stays in the attack layer.
            Vector3 trampleObjectPos = new Vector3(trampleTarget.transform.position.x, trampleTarget.transform.position.y, actor.transform.position.z);
            Vector3 trampleDirection = Vector3.Normalize(trampleObjectPos - actor.transform.position);
            Vector3 trampleTargetPos = trampleObjectPos - (trampleDirection * 0.5f);
            GoTweenConfig trampleConfig = new GoTweenConfig().position(trampleTargetPos, false).setEaseType(GoEaseType.QuadIn);
            yield return new WaitForTween(new CombatGoTween(actor.transform, 0.3f, trampleConfig));
            trampleHitRoutine = StartCoroutine(CardHitTween(action, action.TrampleCardUID));
            trampleStatusChangeRoutine = StartCoroutine(StatusChange(action, action.TrampleCardUID));
        }

        Vector3 SettleTargetAngle = new Vector3(0, 0, 40);
        // Returns to attackStartPos, which is still lifted; the original z is restored only after
        // every hit routine has finished.
        GoTweenConfig returnConfig = new GoTweenConfig().localEulerAngles(SettleTargetAngle, true).localPosition(attackStartPos, false).setEaseType(GoEaseType.QuadOut);

        yield return new WaitForTween(new CombatGoTween(actor.transform, 0.3f, returnConfig));

        // Awaited down here since trample can start these routines too
        yield return hitRoutine;
        yield return statusChangeRoutine;
        // These stay null when there was no trample, and yielding null only waits one frame.
        yield return trampleHitRoutine;
        yield return trampleStatusChangeRoutine;

        // Drops the card back from CARD_ATTACK_Z to its original local position.
        actor.transform.localPosition = attackingCardOrigPos;
    }

    #endregion

    #region Skill animation
    /// <summary>
    /// Plays a skill: scrolls to the actor, runs the actor pulse and effect, then starts one target
    /// routine per target, 0.8 s apart scaled by combat speed. It then applies the actor's own
    /// status changes. Negative values, a missing actor or a skill with no animation config end the
    /// routine before any status is applied.
    /// </summary>
    public IEnumerator PlaySkillEffect(ServiceCombatActionData action) {
        MilaNex.Assert(action.Targets.Count > 0, "Cannot animate combat action, action has no targets");

        if (action.Value < 0) {
            // no-op
            yield break;
        }

        // Find the card that is performing this action
        GameObject actor = Board.GetGameObjectByUID(action.CardUID);
        if(actor == null) {
            MilaNex.Fail("Unable to find combat animation actor with UID " + action.CardUID);
            yield break;
        }

        ServiceCombatAnimationData skillAnim;
        // Animation configs are looked up by skill ID; without one, the skill plays no visuals and
        // none of its status changes are applied here.
        if (!Managers.Combat.AnimationConfigs.TryGetValue(action.SkillID, out skillAnim)) {
            Log.Combat.Warn("Unable to find skill animation for skill ID: " + action.SkillID);
            yield break;
        }

        // Scroll the board to this card
        yield return Board.ScrollBoardToCard(actor);

        // Animate the actor
        if (skillAnim.PulseActor) {
            // The pulse is started but not waited on.
            StartCoroutine(PulseCard(actor));
        }
        if (skillAnim.HasActorEffect) {
            // The actor effect blocks the rest of the skill only when its config sets
            // WaitForAnimation.
            var actorEffect = StartCoroutine(CardEffect(action, actor, skillAnim.ActorEffect));
            if (skillAnim.ActorEffect.WaitForAnimation) {
                yield return actorEffect;
            }
        }

        // Wait for the projectile delay
        if (skillAnim.HasProjectileEffect) {
            // The projectile delay is waited once, before any target starts, not once per target.
            yield return CombatWait(skillAnim.ProjectileEffect.Delay);
        }

        // Animate effect for each target
        Coroutine lastRoutine = null;
        // Target routines overlap; each one starts after a fixed stagger instead of waiting for
        // the one before.
        foreach (int target in action.Targets) {
            lastRoutine = StartCoroutine(PlaySkillEffectForTarget(action, actor, skillAnim, target));
            yield return CombatWait(0.8f / Managers.Player.CombatSpeedSetting);
        }
        // Only the last target's routine is awaited; earlier targets started sooner and are
        // expected to finish within that time.
        yield return lastRoutine;

        // Status change for the skill user
        if (action.CardUID != 0) {
            yield return StatusChange(action, action.CardUID);
        }

        // Status entries are applied only for targets and the actor, so any entry for another card
        // is never animated or applied; this assertion reports that case.
        var allStatusChangesHandled = action.Status.All(status => action.Targets.Contains(status.CardUID) || status.CardUID == action.CardUID);
        MilaNex.Assert(allStatusChangesHandled, "Action {0} specifies status changes that target invalid cards, status changes will not animate", action);
    }
    #endregion

    /// <summary>
    /// Shows one card or leader taking a hit: sparks, an optional block effect, then a small
    /// bounce. Damage is taken from the card's displayed health compared with the action's new
    /// health, and a hit of zero damage stops after the sparks and block effect.
    /// </summary>
    IEnumerator CardHitTween(ServiceCombatActionData action, int CardUID) {
        GameObject card = Board.GetGameObjectByUID(CardUID);
        CardViewFull cardView = card.GetComponent<CardViewFull>();
        bool isOpponent = Board.IsOpponent(card);

        var attackSparks = Instantiate(_cardHitPrefab);
        // Sparks are parented beside the card rather than under it, so they do not inherit its
        // scale or get hidden with it.
        attackSparks.transform.SetParent(card.transform.parent);
        attackSparks.transform.position = new Vector3(card.transform.position.x, card.transform.position.y, CARD_EFFECT_Z);
        attackSparks.transform.localScale = Vector3.one;
        Destroy(attackSparks, 2f);

        // The block effect runs alongside the hit bounce and is not awaited.
        if (action.HasCardBlock(CardUID)) {
            StartCoroutine(CardBlockTween(action, CardUID));
        }

        ServiceCombatStatusData status = action.CardStatus(CardUID, "health");
        int damage;
        // Without a view or a health entry, the action's own value is used as the damage.
        if(cardView == null || status == null) {
            // prob done now
            damage = action.Value;
        } else {
            // For example, displayed health 5 and new health 2 give a damage of 3.
            damage = cardView.GetCombatStatus("health") - status.StatusValue;
        }
        if (damage == 0) {
            // no-hit, don't animate
            yield break;
        }

        if (CardUID < 0) { // Negative card UIDs symbolize player leader cards.
            GameObject defendingHero = isOpponent ? Board.OpponentPortrait : Board.PlayerPortrait;
            GoTweenChain heroAnim = new GoTweenChain();
            heroAnim.autoRemoveOnComplete = true;

            Vector3 heroHitTargetPos;
            Vector3 heroReboundTargetPos;
            Vector3 heroRebound2TargetPos;

            // Shake the screen depending on the damage dealt to a hero.
            // @or = OneShotShakeRotation, rc = OneShotShakeReductionFactor
            float or, rc;

            // The opponent's leader dips 0.3 units down, rebounds 0.15 up, then 0.15 down and
            // settles; the player's leader moves the other way. Card bounces below use the
            // opposite signs.
            if (isOpponent) {
                heroHitTargetPos = new Vector3(defendingHero.transform.localPosition.x, defendingHero.transform.localPosition.y - .3f, defendingHero.transform.localPosition.z);
                heroReboundTargetPos = new Vector3(defendingHero.transform.localPosition.x, defendingHero.transform.localPosition.y + .15f, defendingHero.transform.localPosition.z);
                heroRebound2TargetPos = new Vector3(defendingHero.transform.localPosition.x, defendingHero.transform.localPosition.y - .15f, defendingHero.transform.localPosition.z);
            } else {
                heroHitTargetPos = new Vector3(defendingHero.transform.localPosition.x, defendingHero.transform.localPosition.y + .3f, defendingHero.transform.localPosition.z);
                heroReboundTargetPos = new Vector3(defendingHero.transform.localPosition.x, defendingHero.transform.localPosition.y - .15f, defendingHero.transform.localPosition.z);
                heroRebound2TargetPos = new Vector3(defendingHero.transform.localPosition.x, defendingHero.transform.localPosition.y + .15f, defendingHero.transform.localPosition.z);
            }

            Managers.Audio.PlaySound("Combat/cardbabies_leader_take_damage");
            GoTween heroHit = new GoTween(defendingHero.transform, 0.1f, new GoTweenConfig().localPosition(heroHitTargetPos, false).setEaseType(GoEaseType.QuadOut));

            // The new health comes from the action when it has a health entry, otherwise from the
            // portrait's current value, which makes the delta below zero.
            int health = status != null ? status.StatusValue : defendingHero.GetComponent<LeaderPortrait>().health;
            heroHit.setOnBeginHandler((a) =>
            {
                // oneshot will check the AccumulativeDamage to determine the shake rotation and the CurrentReductionFactor.
                // The CurrentReductionFactor has to two digits and reduces it's shake rotation.
                // We set the ReductionFactor so that we have different shake rotation effect per damage dealt to a hero.
                // More damage = more shake in rotation, something like that. 
                int originalHealth = defendingHero.GetComponent<LeaderPortrait>().health;
                // The delta sets the shake strength. For example, a new health of 3 against a
                // shown 9 gives -6 and a shake of (0.6, 0.6). A delta of -4 or -5 gives (0.3,
                // 0.4), and anything smaller gives (0.1, 0.2).
                int delta = health - originalHealth;

                or = delta <= -6 ? 0.6f : delta <= -4 ? 0.3f : 0.1f;
                rc = delta <= -6 ? 0.6f : delta <= -4 ? 0.4f : 0.2f;
                Camera.main.GetComponent<CameraShake>().Shake( or, rc );
                defendingHero.GetComponent<LeaderPortrait>().playAnimation( "hurt", 0f );
                // The portrait's health is updated when the hit begins, clamped so it never shows
                // below zero.
                defendingHero.GetComponent<LeaderPortrait>().health = Mathf.Max( health, 0 );
            });

			GoTween heroRebound = new GoTween(defendingHero.transform, 0.1f, new GoTweenConfig().localPosition(heroReboundTargetPos).setEaseType(GoEaseType.QuadIn));
			GoTween heroRebound2 = new GoTween(defendingHero.transform, 0.1f, new GoTweenConfig().localPosition(heroRebound2TargetPos, false).setEaseType(GoEaseType.QuadOut));
			// The settle target is read now, before any tween runs, so it is the leader's resting
			// position.
			GoTween heroSettle = new GoTween(defendingHero.transform, 0.1f, new GoTweenConfig().localPosition(defendingHero.transform.localPosition, false).setEaseType(GoEaseType.QuadInOut));

            heroAnim.append(heroHit).append(heroRebound).append(heroRebound2).append(heroSettle);
            if (Managers.Tutorial.IsActive) {
                heroAnim.setOnBeginHandler((x) => {
                    Managers.Tutorial.EventTriggered("heroHit", null);
                });
                // Defeating the opposing leader while a tutorial runs marks the first combat
                // tutorial complete, even before the animation plays.
                if (isOpponent && health <= 0) {
                    Managers.Tutorial.SetFirstCombatTutorialComplete();
                }
            }
            // Only a surviving leader goes back to its default animation; a leader at zero health
            // stays on the hurt animation.
            heroAnim.setOnCompleteHandler((a) => {
				if (health > 0) {
					defendingHero.GetComponent<LeaderPortrait>().playAnimation("default", 1 / Managers.Player.CombatSpeedSetting);
				}
            });

            // The hero tweens are plain GoTweens, so the combat speed reaches them only through
            // the chain's timeScale set by UpdateTween.
            yield return UpdateTween(heroAnim).waitForCompletion();
        } else {
            if (Managers.Tutorial.IsActive) {
                Managers.Tutorial.EventTriggered("cardHit", null);
            }
            Managers.Audio.PlaySound("Combat/cardbabies_card_take_damage");
            // A card whose new health is zero or less skips the bounce; StatusChange fades it out
            // instead.
            if (status == null || status.StatusValue > 0) {
                // The current local position is captured as the final settle point, so the card
                // returns to its place after the three offsets.
                Vector3 cardSettleTargetPos = card.transform.localPosition;
                Vector3 cardHitTargetPos;
                Vector3 cardReboundTargetPos;
                Vector3 cardRebound2TargetPos;

                if (isOpponent) {

                    cardHitTargetPos = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y + .3f, card.transform.localPosition.z);
                    cardReboundTargetPos = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y - .15f, card.transform.localPosition.z);
                    cardRebound2TargetPos = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y + .15f, card.transform.localPosition.z);

                } else {
                    cardHitTargetPos = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y - .3f, card.transform.localPosition.z);
                    cardReboundTargetPos = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y + .15f, card.transform.localPosition.z);
                    cardRebound2TargetPos = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y - .15f, card.transform.localPosition.z);
                }


                GoTweenChain hitAnim = new GoTweenChain();
                hitAnim.autoRemoveOnComplete = true;

                GoTween firstHitAnim = new CombatGoTween(card.transform, 0.1f, new GoTweenConfig().localPosition(cardHitTargetPos, false).setEaseType(GoEaseType.QuadOut));
                GoTween secondHitAnim = new CombatGoTween(card.transform, 0.1f, new GoTweenConfig().localPosition(cardReboundTargetPos, false).setEaseType(GoEaseType.QuadIn));
                GoTween thirdHitAnim = new CombatGoTween(card.transform, 0.1f, new GoTweenConfig().localPosition(cardRebound2TargetPos, false).setEaseType(GoEaseType.QuadOut));
                GoTween lastHitAnim = new CombatGoTween(card.transform, 0.1f, new GoTweenConfig().localPosition(cardSettleTargetPos, false).setEaseType(GoEaseType.QuadInOut));

                hitAnim.append(firstHitAnim);
                hitAnim.append(secondHitAnim);
                hitAnim.append(thirdHitAnim);
                hitAnim.append(lastHitAnim);
                yield return UpdateTween(hitAnim).waitForCompletion();
            }
        }
    }

    /// <summary>
    /// Runs one target's part of a skill in order: projectile (awaited), optional pulse, target
    /// effect (awaited), the configured delay, then the status change for that target.
    /// </summary>
    IEnumerator PlaySkillEffectForTarget(ServiceCombatActionData action, GameObject actor, ServiceCombatAnimationData animation, int TargetUID) {
        GameObject target = Board.GetGameObjectByUID(TargetUID);

        if (animation.HasProjectileEffect) {
            // The board scrolls to the target only for single-target skills; with several targets
            // it stays where it is.
            if (action.Targets.Count == 1) {
                // Scroll the board to this card
                yield return Board.ScrollBoardToCard(target);
            }

            yield return ProjectileTween(action, actor, target, animation.ProjectileEffect, animation.RotateProjectile);
        }

        if (animation.PulseTarget) {
            StartCoroutine(PulseCard(target));
        }


        if (animation.HasTargetEffect) {
            ServiceCombatEffectData targetEffect = animation.TargetEffect;
            // The effect is chosen in steps and later checks win: default, then the player-side
            // variant for a non-opponent target, then the barrier variant when the target's
            // barrier is above zero.
            if (animation.HasTargetPlayerEffect && !Board.IsOpponent(target)) {
                targetEffect = animation.TargetPlayerEffect;
            }
            var targetBarrier = target.GetComponent<ICombatEntity>().GetCombatStatus("barrier");
            if (animation.HasTargetBarrierEffect && targetBarrier > 0) {
                targetEffect = animation.TargetBarrierEffect;
            }
            yield return CardEffect(action, target, targetEffect);
        }

        yield return CombatWait(animation.StatusChangeDelay);
        yield return StatusChange(action, TargetUID);
    }

    /// <summary>
    /// Scales a card up by 1.3 and back. Cards with a CardViewFull use a base scale of 0.5 (so 0.5
    /// to 0.65 and back) and others use 1.
    /// </summary>
    IEnumerator PulseCard(GameObject card) {
        float pulseScale = 1.3f;
        Vector3 startScale = Vector3.one * (card.GetComponent<CardViewFull>() == null ? 1f : 0.5f);
        card.transform.localScale = startScale;
        // These tweens are not tagged with the shared id; their speed is baked into the duration,
        // so a later speed change does not affect them.
        Go.addTween(new GoTween(card.transform, 0.2f / Managers.Player.CombatSpeedSetting, new GoTweenConfig().scale(startScale * pulseScale, false).setEaseType(GoEaseType.QuadOut)));
        yield return CombatWait(0.2f);
        Go.addTween(new GoTween(card.transform, 0.2f / Managers.Player.CombatSpeedSetting, new GoTweenConfig().scale(startScale, false).setEaseType(GoEaseType.QuadInOut)));
        yield return CombatWait(0.21f);
        // The final assignment resets the scale exactly in case a tween stopped short of its end
        // value.
        card.transform.localScale = startScale;//Mostly so we make sure the toon particles don't break due to no Z set in scale
    }

    /// <summary>
    /// Flies a projectile prefab from source to target along a three-point curve and waits for the
    /// flight. Effects tied to the start and end of the flight run from the flow's begin and
    /// complete handlers.
    /// </summary>
    IEnumerator ProjectileTween(ServiceCombatActionData action, GameObject source, GameObject target, ServiceCombatEffectData config, bool rotate) {
        GameObject projectilePrefab = null;
        yield return Managers.Assets.LoadAsset<GameObject>(config.Asset, config.Bundle, (name, asset) => { projectilePrefab = asset; });

        if (projectilePrefab == null) {
            Log.Combat.Warn("Failed to load projectile asset");
            yield break;
        }

        // An empty wrapper object is the one moved along the path, so the prefab instance inside
        // it keeps its own local rotation and offset.
        GameObject projectile = new GameObject();
        projectile.name = "Projectile " + source.name + " -> " + target.name;
        GameObject go = Instantiate(projectilePrefab) as GameObject;
        ApplySpeed(go);
        go.transform.SetParent(projectile.transform, false);
        go.transform.localPosition = Vector3.zero;

        // Prepare a skill icon sprite
        if (go.GetComponent<SkillDisplayMarker>() != null) {
            ApplySkillIcon(action, go);
        }

        // Prepare a rotation so the projectile faces kind of the way it's going
        if (rotate) {
            // The -90 on y is applied to the inner instance so the prefab faces along the path
            // when the look-at rotation turns the wrapper.
            go.transform.localEulerAngles = new Vector3(go.transform.localEulerAngles.x, go.transform.localEulerAngles.y - 90, go.transform.localEulerAngles.z);
        }

        // Kept hidden until the flow begins, so nothing shows while the tween is waiting to start.
        projectile.SetActive(false);

        projectile.transform.SetParent(CardsContainer, true);

        Fader projectileFader = go.GetComponent<Fader>();
        var animator = go.GetComponentInChildren<Animator>();

        GoTweenFlow ProjectileTween = new GoTweenFlow();

        var startPos = new Vector3(source.transform.position.x, source.transform.position.y, CARD_EFFECT_PROJECTILE_Z);
        var targetPos = new Vector3(target.transform.position.x, target.transform.position.y, CARD_EFFECT_PROJECTILE_Z);
        bool isOpponent = Board.IsOpponent(source);
        bool isTargetLeader = Board.IsLeader(target);
        // projectiles will have a maximum speed in units per second, and enforce a certain min/max time (in seconds) for projectile animations
        var projectileDistance = (targetPos - startPos).magnitude;
        var projectileSpeed = 5f;
        // Time is distance over 5 units per second, clamped to between 0.5 and 1 s. For example, 3
        // units gives 0.6 s, 1 unit gives 0.5 s and 8 units gives 1 s.
        var projectileDuration = Mathf.Min(Mathf.Max(projectileDistance / projectileSpeed, 0.5f), 1f);
        float midPosOffsetX, midPosOffsetY;
        // For a level throw, the midpoint sits halfway along x and is pushed off in y. For
        // example, a player throw from (0,0) to (4,0) has its midpoint at (2,-2).
        if (startPos.y == targetPos.y) {
            // throw straight forward, fake the height
            midPosOffsetX = (targetPos.x - startPos.x) / 2;
            midPosOffsetY = (isOpponent ? 1 : -1) * Mathf.Max(projectileDistance * 0.5f, 0.5f);
        } else {
            // base above/below is opposite the throw direction, at least for now
            midPosOffsetX = (startPos.x > targetPos.x ? 1 : -1) * Mathf.Max(projectileDistance * 0.5f, 0.5f);
            midPosOffsetY = (targetPos.y - startPos.y) / 2;
        }
        var midPos = new Vector3(startPos.x + midPosOffsetX, startPos.y + midPosOffsetY, startPos.z);
        PositionPathTweenProperty pathProperty;
        // Leader targets use the world-space points as they are; card targets convert each point
        // into the wrapper's parent space.
        if (isTargetLeader) {
            pathProperty = new PositionPathTweenProperty(
                new GoSpline(new Vector3[] { startPos, midPos, targetPos }),
                false, false,
                rotate ? GoLookAtType.NextPathNode : GoLookAtType.None
            );
        } else {
            // need to use parent's local coordinates, since the card's local coords might be something simpler/different (± 1)
            pathProperty = new PositionPathTweenProperty(
                new GoSpline(new Vector3[] {
                    projectile.transform.parent.InverseTransformPoint(startPos),
                    projectile.transform.parent.InverseTransformPoint(midPos),
                    projectile.transform.parent.InverseTransformPoint(targetPos)
                }),
                false, true,
                rotate ? GoLookAtType.NextPathNode : GoLookAtType.None
            );
        }


        GoTween moveProjectile = new GoTween(
            projectile.transform,
            projectileDuration,
            new GoTweenConfig()
                .addTweenProperty(pathProperty)
                .setEaseType(GoEaseType.QuadIn)
        );

        ProjectileTween.insert(0, moveProjectile);

        // Everything visible starts here, when the flow actually begins, rather than when it is
        // built.
        ProjectileTween.setOnBeginHandler((a) => {
            bool effectExists = false;

            if (config.Sound != null) {
                Managers.Audio.PlaySound(config.Sound);
            }

            // Particle systems are matched to the combat speed because they are not driven by the
            // tween timeScale.
            foreach (var particle in go.GetComponentsInChildren<ParticleSystem>()) {
                var main = particle.main;
                main.simulationSpeed = Managers.Player.CombatSpeedSetting;
            }

            projectile.SetActive(true);
            projectile.transform.SetParent(target.transform.parent);
            projectile.transform.localPosition = startPos;
            if (projectileFader != null) {
                effectExists = true;
                projectileFader.alpha = 0f;
                Go.addTween(new GoTween(projectileFader, 0.2f, new GoTweenConfig().floatProp("alpha", 1f) ));
            }

            // if has "start" animation
            if (animator != null && animator.HasState(0, Animator.StringToHash("start"))) {
                effectExists = true;
                StartCoroutine(StartEffectAnimation(animator, "start"));
                float startAnimDuration = CurrentAnimationDuration(animator);
                if (CombatTime(ProjectileTween.totalDuration) > startAnimDuration) {
                    StartCoroutine(LoopEffectAnimation(animator, "loop", startAnimDuration, 0));
                }
            }

            // A prefab with neither a fader nor a start animation grows from 0.4 to full scale
            // over half the flight instead.
            if (!effectExists) {
                projectile.transform.localScale = Vector3.one * 0.4f;
                Go.addTween(new GoTween(projectile.transform, projectileDuration / 2, new GoTweenConfig().scale(Vector3.one, false).setEaseType(GoEaseType.QuadIn)));
            }
        });

        // The end effect is chosen in order: the "end" animation state, otherwise a 0.2 s
        // fade-out, otherwise the projectile is hidden at once.
        ProjectileTween.setOnCompleteHandler(a => {
            bool effectExists = false;

            if (config.EndSound != null) {
                Managers.Audio.PlaySound(config.EndSound);
            }

            foreach (var particle in go.transform.GetComponentsInChildren<ParticleSystem>()) {
                particle.Stop();
            }

            if (animator != null && animator.HasState(0, Animator.StringToHash("end"))) {
                effectExists = true;
                StartCoroutine(EndEffectAnimation(animator, "end"));
            }

            if (!effectExists && projectileFader != null) {
                effectExists = true;
                Go.addTween(new GoTween(projectileFader, 0.2f, new GoTweenConfig().floatProp("alpha", 0f)));
            }

            if (!effectExists) {
                projectile.gameObject.SetActive(false);
            }

            // The 4 s delay lets stopped particles and end animations finish before the wrapper is
            // removed.
            Destroy(projectile, 4f);
        });

        yield return UpdateTween(ProjectileTween).waitForCompletion();
    }

    /// <summary>
    /// Puts the skill icon named by the action's status onto a projectile's "Skill Icon" child.
    /// Each missing piece stops the routine with a warning or failure instead of throwing.
    /// </summary>
    void ApplySkillIcon(ServiceCombatActionData action, GameObject target) {
        if (action.Status.Count == 0) {
            MilaNex.Fail("Projectile effect had SkillDisplayMarker, but combat action did not have a status specifying which skill to display: {0}", action);
            return;
        }

        var skillIconView = target.transform.Find("Skill Icon");
        if (skillIconView == null) {
            Log.Combat.Warn("Combat animation effect with SkillDisplayMarker didn't have a child object named \"Skill Icon\"");
            return;
        }

        var sprite = skillIconView.GetComponentInChildren<tk2dSprite>();
        if (sprite == null) {
            Log.Combat.Warn("Combat animation effect with SkillDisplayMarker had no tk2dSprite under the \"Skill Icon\" object");
            return;
        }

        // The first status string is tried, then the second; if neither resolves to a skill type,
        // the placeholder icon is used.
        SkillType skillType = Managers.Card.GetSkillTypeByID(action.Status[0].StatusString);
        if (skillType == null && action.Status.Count > 1) {
            skillType = Managers.Card.GetSkillTypeByID(action.Status[1].StatusString);
        }
        if (skillType == null) {
            Managers.Sprite.LoadSprite(sprite, "placeholderSkillIcon", 0);
            MilaNex.Fail("Using the placeholder skill icon to display the skill, because for some reason StatusString was invalid or had missing data.");
        } else {
            Managers.Sprite.LoadSprite(sprite, skillType.Icon, skillType.Asset.assetBundleID);
        }
    }


    /// <summary>
    /// Loads and plays one effect prefab on a card and waits for its visible part: the configured
    /// delay, then the "start" clip, then the "loop" state for the rest of config.Duration. The
    /// effect is then torn down by ending particles, fading, playing an end animation or hiding.
    /// </summary>
    IEnumerator CardEffect(ServiceCombatActionData action, GameObject card, ServiceCombatEffectData config) {
        GameObject effectPrefab = null;
        yield return Managers.Assets.LoadAsset<GameObject>(config.Asset, config.Bundle, (name, asset) => { effectPrefab = asset; });

        if (effectPrefab == null) {
            Log.Combat.Warn("Could not find asset for card effect: " + action.SkillID);
            yield break;
        }

        yield return CombatWait(config.Delay);

        GameObject effect = Instantiate(effectPrefab) as GameObject;
        ApplySpeed(effect);
        // The effect is parented beside the card with its world position set from the card's,
        // offset by CARD_EFFECT_Z in z.
        effect.transform.SetParent(card.transform.parent, false);
        effect.transform.position = card.transform.position + new Vector3(0, 0, CARD_EFFECT_Z);
        bool hasParticles = false;
        var particleSystems = effect.GetComponentsInChildren<ParticleSystem>();
        foreach (var particle in particleSystems) {
            var main = particle.main;
            main.simulationSpeed = Managers.Player.CombatSpeedSetting;
            hasParticles = true;
        }

        if (config.Sound != null) {
            Managers.Audio.PlaySound(config.Sound);
        }

        effect.SetActive(true);

        var animator = effect.GetComponentInChildren<Animator>();
        if (animator != null) {
            // "start" and "loop" animation names should be the same per effect prefab or these won't animate correctly
            yield return StartEffectAnimation(animator, "start");

            float startAnimDuration = CurrentAnimationDuration(animator);
            yield return LoopEffectAnimation(animator, "loop", 0, (config.Duration - startAnimDuration));
        }

        foreach (var particle in particleSystems) {
            particle.Stop();
        }

        if (config.EndSound != null) {
            Managers.Audio.PlaySound(config.EndSound);
        }

        // The destroy delay is the longest of the tails in play: 4 s for particles or an end
        // animation, 0.2 s for a fader alone, and 0 when there is none.
        float destroyDelay = hasParticles ? 4f : 0f;
        bool hasEndAnim = false;
        if (effect.GetComponent<Fader>() != null) {
            // there's a < ¼ sec effect ending fade animation, in that case
            hasEndAnim = true;
            destroyDelay = Mathf.Max(destroyDelay, 0.2f);
            Go.addTween(new GoTween(effect.GetComponent<Fader>(), 0.2f, new GoTweenConfig().floatProp("alpha", 0f)));
        }

        if (animator != null && animator.HasState(0, Animator.StringToHash("end"))) {
            // there's an end animation with the given name
            hasEndAnim = true;
            destroyDelay = Mathf.Max(destroyDelay, 4f);
            StartCoroutine(EndEffectAnimation(animator, "end"));
        }

        // With nothing left to play out, the effect is hidden at once and destroyed right away.
        if (!hasEndAnim && !hasParticles) {
            effect.SetActive(false);
        }

        Destroy(effect, destroyDelay);

    }

    #region Effect animations
    /// <summary>
    /// The start, loop and end routines rename the animator's GameObject to mark which phase it is
    /// in; LoopEffectAnimation reads that name to avoid overriding an end animation already
    /// playing.
    /// </summary>
    IEnumerator StartEffectAnimation(Animator animator, string startAnimName) {
        animator.gameObject.name = "StartEffect";
        var clips = animator.runtimeAnimatorController.animationClips;
        if (animator.HasState(0, Animator.StringToHash(startAnimName))) {
            animator.Play(startAnimName);
            // Waits the length of the clip that layer 0 reports after Play; indexing [0] requires
            // at least one clip to be reported.
            yield return CombatWait(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);
        }
    }
    IEnumerator LoopEffectAnimation(Animator animator, string loopAnimName, float delay = 0, float duration = 0) {
        yield return CombatWait(delay);
        // If the end phase started during the delay, the loop is skipped so it does not replace
        // the end clip.
        if (animator.gameObject.name == "EndEffect") {
            yield break;
        }
        animator.gameObject.name = "LoopEffect";
        var clips = animator.runtimeAnimatorController.animationClips;
        if (animator.HasState(0, Animator.StringToHash(loopAnimName))) {
            animator.Play(loopAnimName);
            // With a duration of zero or less, the loop is started and the routine returns at
            // once.
            if (duration > 0) {
                yield return CombatWait(duration);
            }
        }
    }
    /// <summary>
    /// Converts the current clip's length into real seconds at the combat speed, for comparisons
    /// with other scaled times.
    /// </summary>
    float CurrentAnimationDuration(Animator animator) {
        return CombatTime(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);
    }
    IEnumerator EndEffectAnimation(Animator animator, string endAnimName) {
        animator.gameObject.name = "EndEffect";
        var clips = animator.runtimeAnimatorController.animationClips;
        if (animator.HasState(0, Animator.StringToHash(endAnimName))) {
            animator.Play(endAnimName);
            yield return CombatWait(animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);
        }
    }
    #endregion
    /// <summary>
    /// Applies every status entry the action holds for one card: it writes the new value, plays a
    /// buff or debuff effect, and then animates all resulting number popups together. A lethal
    /// health entry instead fades the card out and ends the routine.
    /// </summary>
    IEnumerator StatusChange(ServiceCombatActionData action, int CardUID) {
        GameObject target = Board.GetGameObjectByUID(CardUID);
        ICombatEntity targetCombatEntity = target != null ? target.GetComponent<ICombatEntity>() : null;
        if (target == null || targetCombatEntity == null) {
            MilaNex.Fail("Unable to find target object {0} (or target object was not a combat entity) for status change of action {1}", CardUID, action);
            yield break;
        }

        List<GameObject> statusDisplayObjects = new List<GameObject>();
        foreach (ServiceCombatStatusData status in action.Status.Where(status => status.CardUID == CardUID)) {
            // Health at zero or below ends processing for this card, so later entries for the same
            // card are not applied.
            bool hasDied = status.StatusFlag == "health" && status.StatusValue <= 0;
            if (hasDied) {
                if (CardUID > 0) { // bad hack, hide cards but do not hide leaders
                    yield return CardFadeDeath(target);
                }
                yield break;
            }

            // The change is measured against the value the card shows now, so an entry already
            // applied elsewhere (delta 0) is skipped.
            int delta = status.StatusValue - targetCombatEntity.GetCombatStatus(status.StatusFlag);
            if (delta == 0) {
                continue;
            }
            // The new value is written before the effect plays, so the card already shows it while
            // the buff or debuff animates.
            targetCombatEntity.SetCombatStatus(status.StatusFlag, status.StatusValue, status.StatusString);

            CombatAnimator.StatusChangeEffect statusEffect;
            if (STATUS_CHANGE_EFFECTS.TryGetValue(status.StatusFlag, out statusEffect)) {
                ServiceCombatEffectData effect = delta > 0 ? statusEffect.PositiveEffect : statusEffect.NegativeEffect;
                // Effects for several entries play one after another, since each is awaited.
                yield return CardEffect(action, target, effect);
            }

            GameObject statusDisplayPrefab;
            if (_statusDisplayPrefabs.TryGetValue(status.StatusFlag, out statusDisplayPrefab)) {
                // A positive delta gets an explicit "+" (for example "+3"); a negative int already
                // carries its minus sign.
                string text = (delta > 0 ? "+" : "") + delta;
                GameObject display = Instantiate(statusDisplayPrefab) as GameObject;
                display.name = "StatusDisplay (" + target.name + ") " + status.StatusFlag + " " + text;
                display.transform.Find("Text").GetComponent<TextMeshPro>().text = text;
                display.transform.Find("Text").GetComponent<TextMeshPro>().color = delta > 0 ? Color.green : Color.red;
                display.transform.SetParent(target.transform.parent, false);
                display.transform.localScale = 0.5f * Vector3.one;
                statusDisplayObjects.Add(display);
            }
        }

        GoTweenFlow flow = new GoTweenFlow();
        for (int i = 0; i < statusDisplayObjects.Count; i++) {
            var display = statusDisplayObjects[i];
            // Popups are centred on the card 0.8 units apart. For example, three popups sit at
            // -0.8, 0 and 0.8, and two sit at -0.4 and 0.4.
            float xOffset = (0.8f) * (i - (statusDisplayObjects.Count - 1) / 2.0f);
            // displays move away from the card, towards the middle of the board
            bool bIsOpponent = Board.IsOpponent(target);
            Vector3 statusDisplayEffect = new Vector3(0, bIsOpponent ? 0.8f : -0.8f, 0);
            display.transform.position = target.transform.position + new Vector3(xOffset, 0, CARD_EFFECT_STATUS_Z);
            GoTweenChain displayAnim = new GoTweenChain();

            // Each popup rises or drops 0.8 units (relative), holds for 0.6 s, then fades for 0.4
            // s; all chains are inserted at time 0 so they run together.
            displayAnim.append(new GoTween(display.transform, 0.4f, new GoTweenConfig().localPosition(statusDisplayEffect, true).setEaseType(GoEaseType.QuadInOut)));
            displayAnim.appendDelay(0.6f);
            displayAnim.append(new GoTween(display.GetComponent<Fader>(), 0.4f, new GoTweenConfig().floatProp("alpha", 0f)));
            flow.insert(0, displayAnim);
        }

        // The popups are destroyed only after the whole flow completes, so none vanishes mid-fade.
        yield return UpdateTween(flow).waitForCompletion();

        foreach (GameObject display in statusDisplayObjects) {
            Destroy(display);
        }
    }

    /// <summary>
    /// Fades a dead card out over 0.5 s by taking its Fader alpha and CardView color to clear
    /// together, with the death effect and sound played as the fade begins.
    /// </summary>
    IEnumerator CardFadeDeath(GameObject card) {

        if(card == null) {
            yield break;
        }

        GoTweenFlow cardFadeOut = new GoTweenFlow();
        cardFadeOut.autoRemoveOnComplete = true;
        cardFadeOut.insert(0, new GoTween(card.GetComponent<Fader>(), 0.5f, new GoTweenConfig().floatProp("alpha", 0f)));
		cardFadeOut.insert(0, new GoTween(card.GetComponent<CardView>(), 0.5f, new GoTweenConfig().colorProp("color", Color.clear, false)));
        cardFadeOut.setOnBeginHandler(x => {
            // The card is checked again here because the handler runs later, when the flow starts.
            if (card != null) {
                Managers.Audio.PlaySound("Combat/sfx_throwdown_destroy-card");
                // slightly in front...
                GameObject deathEffect = Instantiate(CardDeathPrefab);
                deathEffect.transform.SetParent(card.transform.parent, false);
                // The death effect is placed at the card's local position, 0.1 nearer in z.
                deathEffect.transform.localPosition = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y, card.transform.localPosition.z - .1f);
                Destroy(deathEffect, 4f);
                // The card is marked dead when the fade begins, not when it ends.
                card.GetComponent<CardView>().status = CardView.CardStatus.dead;
            }
        });

        yield return UpdateTween(cardFadeOut).waitForCompletion();
    }

    /// <summary>
    /// Shows the block effect for one card, chosen in the order armored, then barrier, then
    /// bodyguard. The sound plays before the prefab loads, and the effect stays for 2 s scaled by
    /// combat speed before it is removed.
    /// </summary>
    IEnumerator CardBlockTween(ServiceCombatActionData action, int CardUID) {
        GameObject card = Board.GetGameObjectByUID(CardUID);

        string prefab = null;
        string sound = null;
        if (action.CardBlock(CardUID, "armored") != null) {
            prefab = "Sturdy_Blocking";
            sound = "Combat/sfx_throwdown_sturdy_appear";
        } else if (action.CardBlock(CardUID, "barrier") != null) {
            prefab = "Shield_Blocking";
            sound = "Combat/sfx_shield_card_hit";
        } else if (action.CardBlock(CardUID, "bodyguard") != null) {
            prefab = "Bodyguard_Blocking";
            sound = "Combat/sfx_bodyguard_impact";
        } else {
            MilaNex.Fail("No block found in action");
            yield break;
        }

        Managers.Audio.PlaySound(sound);

        GameObject block = null;
        // The prefab is instantiated inside the load callback, so block is set only once that
        // callback has run.
        yield return Managers.Assets.LoadAsset<GameObject>(prefab, 1, (name, asset) => {
            block = Instantiate(asset);
        });

        // The world position is kept when parenting and then set to the card's position, offset by
        // CARD_EFFECT_Z in z.
        block.transform.SetParent(card.transform.parent, true);
        block.transform.position = card.transform.position + new Vector3(0, 0, CARD_EFFECT_Z);
        ApplySpeed(block);

        yield return CombatWait(2f);

        Destroy(block);
    }
}
