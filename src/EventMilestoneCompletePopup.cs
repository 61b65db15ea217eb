/*
 * Shows a milestone-complete popup that claims an event's milestone rewards from the server once
 * it has appeared. It then plays a reward crate animation and opens a reward popup as this popup
 * hides. Init must run first to store the event data. OnAfterShow disables touch and picks the
 * cycling or plain claim call; its callback OnRewardClaimed re-enables touch, spawns the crate and
 * installs a before-hide handler. On success that handler calls ShowRewards, which stops the crate
 * loop and broadcasts achievement updates when the reward popup closes; on failure it only runs
 * the after-rewards callback.
 */
using UnityEngine;
using System.Collections;
using JetBrains.Annotations;
using LanviMex.Utils;
using SkeletonAnimation = Spine.Unity.SkeletonAnimation;

public class EventMilestoneCompletePopup : Popup
{
    public Transform Contents;
    public GameObject Loading;
    public SkeletonAnimation RewardBox;
    /// <summary>
    /// Set by Init and dereferenced in OnAfterShow, so Init has to run before the popup is shown.
    /// </summary>
    private ServiceEventData _eventData;
    /// <summary>
    /// Runs once the flow ends: after the reward popup hides on success, or as this popup starts
    /// hiding after a failed claim. It may stay null, and both call sites check for that.
    /// </summary>
    private System.Action<EventMilestoneCompletePopup> _onAfterRewards;
    /// <summary>
    /// Ends the crate loop in SpawnRewardBox. Only ShowRewards sets it, and nothing resets it.
    /// </summary>
    private bool _hasClickedBox;

    public EventMilestoneCompletePopup Init([NotNull] ServiceEventData eventData)
    {
        base.Init();
        this.PopAnimation = Popup.TPopAnimation.Custom;
        ShowSound = "UI/cardbabies_quest_complete";
        HideSound = string.Empty;

        // The loader and crate stay hidden until OnAfterShow and OnRewardClaimed turn them on.
        this.Loading.SetActive(false);
        this.RewardBox.gameObject.SetActive(false);
        _eventData = eventData;
        return this;
    }

    public override AbstractGoTween PopOutAnimation()
    {
        // Scales Contents up to 1.1 over 0.075 s, then down to 0.5 over 0.1 s, giving a 0.175 s
        // overshoot. It animates Contents, not the root transform that PopInAnimation scales.
        GoTweenChain chain = new GoTweenChain();
        GoTween a = new GoTween(Contents,
            0.075f,
            new GoTweenConfig().scale(new Vector3(1.1f, 1.1f, 1.1f)).setEaseType(GoEaseType.QuadOut));
        GoTween b = new GoTween(Contents,
            0.1f,
            new GoTweenConfig().scale(new Vector3(0.5f, 0.5f, 0.5f)).setEaseType(GoEaseType.QuadIn));
        chain.append(a).append(b);

        return chain;
    }

    public override AbstractGoTween PopInAnimation()
    {
        // Starts from half size so the chain grows it to 1.1 in 0.1 s and settles at 1.0 in 0.075
        // s.
        this.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

        GoTween a = new GoTween(this.transform,
            0.1f,
            new GoTweenConfig().scale(new Vector3(1.1f, 1.1f, 1.1f)).setEaseType(GoEaseType.QuadIn));
        GoTween b = new GoTween(this.transform,
            0.075f,
            new GoTweenConfig().scale(new Vector3(1f, 1f, 1f)).setEaseType(GoEaseType.QuadOut));

        GoTweenChain chain = new GoTweenChain();
        chain.append(a).append(b);

        return chain;
    }

    public override void OnAfterShow()
    {
        base.OnAfterShow();

        // Touch stays off and the loader stays visible until the claim callback arrives.
        this.IsTouchEnabled = false;
        this.Loading.SetActive(true);

        // Cycling events are claimed per cycle, so the cycle ID is sent along with the event ID.
        if (_eventData.IsCycling)
        {
            StartCoroutine(Managers.Events.ClaimCyclingMilestoneRewards(_eventData.EventID, _eventData.CycleID,
                OnRewardClaimed));
        }
        else
        {
            StartCoroutine(Managers.Events.ClaimMilestoneRewards(_eventData.EventID, OnRewardClaimed));
        }
    }

    private void OnRewardClaimed(ClaimEventRewardsResponse response)
    {
        this.IsTouchEnabled = true;
        this.Loading.SetActive(false);
        // The crate spawns whether or not the claim succeeded.
        StartCoroutine(SpawnRewardBox());

        // On failure the before-hide handler only forwards to the after-rewards callback, and
        // CanClose is left as it was.
        if (!response.Response.Result)
        {
            this.setOnBeforeHide(delegate(Popup x)
            {
                if (_onAfterRewards != null) _onAfterRewards(this);
            });
            return;
        }

        // Captured in the closure so the reward popup opens only when this popup begins hiding.
        ServiceRewardData reward = response.rewards;
        this.setOnBeforeHide(delegate(Popup x) { this.ShowRewards(reward); });
        this.CanClose = true;
        Debug.Log(response.Response.Result ? "Claim milestone success: " + _eventData.Name : "Claim milestone fail: " + _eventData.Name);
    }

    private IEnumerator SpawnRewardBox()
    {
        this.RewardBox.gameObject.SetActive(true);
        // Waits for the spawn animation to finish before the idle loop starts.
        yield return StartCoroutine(LanviMex.Utils.ScreenUtil.Play(this.RewardBox, "Crate_V2_Spawn"));

        // Each pass lasts 0.35 + 1.5 + 2.2 = 4.05 s and plays the loop animation and the intro
        // sound twice. The flag is only checked at the start of a pass, so one more pass can run
        // after it is set.
        while (!_hasClickedBox)
        {
            this.RewardBox.state.SetAnimation(0, "Crate_V2_Loop", false);
            yield return new WaitForSeconds(0.35f);
            Managers.Audio.PlaySound("UI/cardbabies_crate_open_intro");
            yield return new WaitForSeconds(1.5f);
            Managers.Audio.PlaySound("UI/cardbabies_crate_open_intro");
            yield return new WaitForSeconds(2.2f);
        }
    }

    private void ShowRewards(ServiceRewardData reward)
    {
        this._hasClickedBox = true;

        string message = LocalizationUtil.LocalizeUI("Milestone Rewards");
        RewardPopup rewardPopup = Managers.Popup.Load<RewardPopup>()
            .Init(reward, null, false, "UI/cardbabies_crate_open", message);

        // Achievements are refreshed only after the reward popup closes. The next achievement ID
        // is broadcast only when it is positive.
        rewardPopup.setOnHide(delegate(Popup a)
        {
            Messenger.Broadcast("ACHIEVEMENTS_UPDATED");

            int achievementID = Managers.Achievement.GetNextAchievementID();
            if (achievementID > 0)
                Messenger<int>.Broadcast("ACHIEVEMENT_PROGRESS_UPDATED", achievementID);

            if (_onAfterRewards != null) _onAfterRewards(this);
        });

        rewardPopup.ShowNext();
    }

    /// <summary>
    /// Replaces any earlier callback, since only one is kept.
    /// </summary>
    public void setOnAfterRewards([NotNull] System.Action<EventMilestoneCompletePopup> action)
    {
        _onAfterRewards = action;
    }
}
