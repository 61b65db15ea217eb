/*
 * Plays the defeat screen. Init loads the commander's defeat portrait and shows at most one reward
 * summary (arena points, negative arena rating, event points or guild war points), storing start
 * and end values for a bar animation. OnAfterShow starts a looping explosion and camera-shake
 * routine alongside ShowRoutine. ShowRoutine animates the rating reward or progress bar, reveals
 * Continue, and continues by itself after 2 seconds. OnHide stops all coroutines, which ends the
 * endless explosion loop, and returns to the default music.
 */
using System.Collections;
using System.Collections.Generic;
using LanviMex.Data;
using LanviMex.Utils;
using static DorvaDex.AbstractManagers;
using TMPro;
using UnityEngine;

public class DefeatPopup : Popup
{
    public GameObject ContinueButton;

    public tk2dSprite Portrait;
    public TextMeshPro[] EnergyCostTexts;
    public Transform[] EnergyIcons;

    public tk2dSpriteAnimator[] Explosions;
    /// <summary>
    /// Created in OnAfterShow. It loops until StopAllCoroutines runs in OnHide.
    /// </summary>
    private IEnumerator explosionAnimator;

    private CameraShake cameraShake;

    public RatingReward RatingReward;
    public Transform PlatinumRatingReward;
    public Transform EventPoints;

    /// <summary>
    /// Decides whether OnContinue goes through Hide or calls OnHide directly.
    /// </summary>
    private bool _closeOnContinue;
    /// <summary>
    /// Range for the bar animation; the start value is the total before this match's change.
    /// </summary>
    private int _startValue;
    private int _endValue;
    private tk2dUIProgressBar _progress;

    public DefeatPopup Init(ServiceRewardData rewardData, bool CloseOnContinue = true)
    {
        base.Init();

        // Blanks the show and hide sounds for this popup.
        ShowSound = string.Empty;
        HideSound = string.Empty;

        _closeOnContinue = CloseOnContinue;

        LanviMex.Data.Card commander = Managers.Deck.CurrentDeckCommander.BaseCard;
        Managers.Sprite.LoadSprite<tk2dSprite>(Portrait, commander.LeaderPictureDefeatFull, commander.BundleID);

        RatingReward.gameObject.SetActive(false);
        EventPoints.gameObject.SetActive(false);
        if(rewardData != null)
        {
            // The branches are checked in order, and only the first matching reward kind is shown.
            if(rewardData.ArenaPoints != 0)
            {
                RatingReward.gameObject.SetActive(true);
                RatingReward.init(rewardData.ArenaPoints, Managers.Arena.PlayerPvPData);
            } else if(rewardData.ArenaRating < 0)
            {
                PlatinumRatingReward.gameObject.SetActive(true);
                PlatinumRatingReward.Find("Text").GetComponent<TextMeshPro>().text = rewardData.ArenaRating.ToString();
                // For example, 1000 points with ArenaRating -25 gives a start of 1025 and an end
                // of 1000.
                _startValue = Managers.Arena.PlayerPvPData.Points - rewardData.ArenaRating;
                _endValue = Managers.Arena.PlayerPvPData.Points;
            }
            else if (rewardData.EventPoints != null && ((rewardData.EventPoints.Number < 0 && !Managers.Events.IsBrawlEvent(rewardData.EventPoints.ID)) || Managers.Events.IsBurgerBossChallengeEvent(rewardData.EventPoints.ID)))
            {
                EventPoints.gameObject.SetActive(true);
                ServiceEventData eventData = Managers.Events.GetEvent(rewardData.EventPoints.ID);
                // Plain challenge events show "Level" plus the number, and burger boss events show
                // "Level+" plus the number; neither sets a bar range. Other events show the number
                // and set the range.
                if(Managers.Events.IsChallengeEvent(rewardData.EventPoints.ID) && !Managers.Events.IsGuildChallengeEvent(rewardData.EventPoints.ID)
                    && !Managers.Events.IsPvPChallengeEvent(rewardData.EventPoints.ID) && !Managers.Events.IsBurgerBossChallengeEvent(rewardData.EventPoints.ID))
                {
                    EventPoints.Find("Text").GetComponent<TextMeshPro>().text = LocalizationUtil.LocalizeUI("Level", null) + rewardData.EventPoints.Number.ToString();
                } else if (Managers.Events.IsBurgerBossChallengeEvent(rewardData.EventPoints.ID))
                {
                    EventPoints.Find("Text").GetComponent<TextMeshPro>().text = LocalizationUtil.LocalizeUI("Level", null) + "+" + rewardData.EventPoints.Number.ToString();
                }
                else
                {
                    EventPoints.Find("Text").GetComponent<TextMeshPro>().text = rewardData.EventPoints.Number.ToString();
                    // For example, event points 500 with Number -20 gives a start of 520 and an
                    // end of 500.
                    _startValue = eventData.Points - rewardData.EventPoints.Number;
                    _endValue = eventData.Points;
                }
                EventPoints.Find("Asset").GetComponent<AssetPrefab>().LoadAsset(eventData.PointsRewardAsset);
            } else if (rewardData.GuildWarPoints > 0)
            {
                ServiceEventData eventData = Managers.GuildWar.CurrentGuildWar;
                EventPoints.gameObject.SetActive(true);
                EventPoints.Find("Text").GetComponent<TextMeshPro>().text = "+" + rewardData.GuildWarPoints.ToString();
                // For example, 300 points with +15 gives a start of 285 and an end of 300.
                EventPoints.Find("Asset").GetComponent<AssetPrefab>().LoadAsset(eventData.PointsRewardAsset); _startValue = eventData.Points - rewardData.GuildWarPoints;
                _endValue = eventData.Points;
            }
        }

        // Explosions start hidden; the animation routine turns each one on in turn.
        foreach(tk2dSpriteAnimator anim in Explosions)
        {
            anim.gameObject.SetActive(false);
        }
        return this;
    }

    public override void OnAfterShow()
    {
        base.OnAfterShow();
        
        // cameraShake may be null here, and Shake checks for that.
        cameraShake = Camera.main.GetComponent<CameraShake>();

        explosionAnimator = animateExplosions();

        // Continue stays hidden until ShowRoutine turns it on.
        ContinueButton.SetActive(false); 

        StartCoroutine(ShowRoutine());
        StartCoroutine(explosionAnimator);
    }

    public IEnumerator ShowRoutine()
    {
        yield return new WaitForSeconds(0.5f);

        if(RatingReward.gameObject.activeSelf)
        {
            StartCoroutine(RatingReward.AnimateRoutine());
        }
        else if(_progress != null)
        {
            // The text grows over 0.2 s, the bar is set to its start value, the text shrinks back
            // over 0.1 s, and the value then animates to the end value.
            Go.addTween(new GoTween(_progress.progressText.transform, 0.2f, new GoTweenConfig().scale(1.2f).setEaseType(GoEaseType.QuadIn)));
            yield return new WaitForSeconds(0.2f);
            _progress.enabled = true;
            _progress.MaxValue = _startValue;
            _progress.MinValue = _endValue;
            _progress.Value = _startValue;
            Go.addTween(new GoTween(_progress.progressText.transform, 0.1f, new GoTweenConfig().scale(1).setEaseType(GoEaseType.QuadOut)));
            yield return new WaitForSeconds(0.1f);
            StartCoroutine(_progress.ValueTo(_endValue, 1f, 0.1f));
        }

        ContinueButton.SetActive(true);
        // If the player has not pressed Continue after 2 seconds, the routine continues on its
        // own.
        yield return new WaitForSeconds(2f);
        OnContinue();
    }

	public void OnContinue()	
	{
	    if(_closeOnContinue)
	    {
	    	Hide();
	    }
	    else
	    {
	    	// When not closing, OnHide is called directly without Hide.
	    	OnHide();
	    }
	}

    public override void OnHide()
    {
        // Stops the explosion loop and ShowRoutine, so a pending automatic continue does not fire.
        StopAllCoroutines();
        Managers.Audio.PlayDefaultMusic();
        base.OnHide();
    }

    private IEnumerator animateExplosions()
    {
        // Each cycle plays three staggered explosions with shakes, waits 1 s, hides them all, then
        // pauses 2 s. One cycle is about 0.5 + 0.8 + 0.45 + 1 + 2 = 4.75 seconds.
        while(true)
        {
            yield return new WaitForSeconds(0.5f);

            Managers.Audio.PlaySound("Combat/sfx_throwdown_defeat-explosions1");
            Explosions[0].gameObject.SetActive(true);
            Explosions[0].Play();

            Shake(0.3f);

            yield return new WaitForSeconds(0.6f);

            yield return new WaitForSeconds(0.2f);

            Managers.Audio.PlaySound("Combat/sfx_throwdown_defeat-explosions2");
            Explosions[1].gameObject.SetActive(true);
            Explosions[1].Play();

            Shake(0.2f);

            yield return new WaitForSeconds(0.4f);

            yield return new WaitForSeconds(0.05f);

            Managers.Audio.PlaySound("Combat/sfx_throwdown_defeat-explosions3");
            Explosions[2].gameObject.SetActive(true);
            Explosions[2].Play();

            Shake(0.2f);

            yield return new WaitForSeconds(1f);

            foreach(tk2dSpriteAnimator anim in Explosions)
            {
                anim.gameObject.SetActive(false);
            }

            yield return new WaitForSeconds(2f);
        }
    }

    private void Shake(float duration)
    {
        if(cameraShake == null)
        {
            return;
        }

        // Passes the given duration with a fixed second argument of 0.2.
        cameraShake.Shake(duration, 0.2f);
    }
}
