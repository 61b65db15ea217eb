using System.Collections;
using UnityEngine;

/// <summary>
/// One mission on the map: its lock, its mastery medal and the dotted path that leads to it from
/// the previous mission. Mastery runs in tiers of three: bronze, silver, gold and onyx, then
/// complete at 12, or already at 9 while onyx mastery is off.
/// </summary>
public class MapNodeView : MonoBehaviour
{
    public GameObject Lock;
    public Fader Fader;

    /// <summary>
    /// The medal holds one object per tier: bronze, silver, gold, onyx and complete.
    /// </summary>
    public Transform MasteryMedal;
    public GameObject[] MasteryTiers;
    public GameObject[] MasteryStars;

    /// <summary>
    /// Dots toward this node, in the order they appear, and dots leaving it toward the next node.
    /// </summary>
    public GameObject[] PathInDots;
    public GameObject[] PathOutDots;

    private const int TIER_COMPLETE = 4;

    private bool _isLocked;
    private int _mastery;
    private System.Action<int, int> _OnAction;

    public int MissionID { get; private set; }
    public int CampaignID { get; private set; }
    public bool IsFirstMissionInCampaign { get; private set; }

    /// <summary>
    /// The node the path comes from; for a campaign's first node it is the last node of the
    /// campaign before, or null for the very first mission.
    /// </summary>
    public MapNodeView PreviousNode { get; set; }

    /// <summary>
    /// An unlocked node shows the path into it, including the previous node's half of it.
    /// </summary>
    public bool IsLocked
    {
        get { return _isLocked; }
        set
        {
            _isLocked = value;
            Lock.SetActive(value);
            Lock.transform.localScale = Vector3.one;
            // A locked mission has no medal.
            MasteryMedal.gameObject.SetActive(!value);
            setDots(PathInDots, !value);
            if (PreviousNode != null)
            {
                PreviousNode.setDots(PreviousNode.PathOutDots, !value);
            }
        }
    }

    public int Mastery
    {
        get { return _mastery; }
        set
        {
            _mastery = value;
            if (_mastery >= 12 || (_mastery >= 9 && !Managers.Player.ConfigData.OnyxMasteryEnabled))
            {
                showMastery(TIER_COMPLETE, 0);
            }
            else
            {
                showMastery(_mastery / 3, _mastery % 3);
            }
        }
    }

    public void Init(int missionID, int campaignID, bool isFirstMissionInCampaign)
    {
        MissionID = missionID;
        CampaignID = campaignID;
        IsFirstMissionInCampaign = isFirstMissionInCampaign;
        transform.localScale = Vector3.one;
        if (Fader != null)
        {
            Fader.alpha = 1f;
        }
    }

    public void SetOnAction(System.Action<int, int> callback)
    {
        _OnAction = callback;
    }

    /// <summary>
    /// Button handler. Locked nodes report their taps too; the map explains the lock.
    /// </summary>
    public void OnAction()
    {
        if (_OnAction != null)
        {
            _OnAction(MissionID, CampaignID);
        }
    }

    public GoTween FadeOutTween()
    {
        return new GoTween(Fader, 0.2f, new GoTweenConfig().floatProp("alpha", 0f).setEaseType(GoEaseType.QuadIn));
    }

    #region Mastery

    // The SetStateBefore methods show the medal of the tier just finished, full of stars, so the
    // matching tween can turn it into the medal for the current Mastery.

    public void SetStateBeforeMasteryBronzeToSilver()
    {
        showMastery(0, MasteryStars.Length);
    }

    public void SetStateBeforeMasterySilverToGold()
    {
        showMastery(1, MasteryStars.Length);
    }

    public void SetStateBeforeMasteryGoldToOnyx()
    {
        showMastery(2, MasteryStars.Length);
    }

    public void SetStateBeforeMasteryGoldComplete()
    {
        showMastery(2, MasteryStars.Length);
    }

    public void SetStateBeforeMasteryOnyxComplete()
    {
        showMastery(3, MasteryStars.Length);
    }

    public AbstractGoTween MasteryBronzeToSilverTween()
    {
        return masteryTierTween();
    }

    public AbstractGoTween MasterySilverToGoldTween()
    {
        return masteryTierTween();
    }

    public AbstractGoTween MasteryGoldToOnyxTween()
    {
        return masteryTierTween();
    }

    public AbstractGoTween MasteryGoldCompleteTween()
    {
        return masteryTierTween();
    }

    public AbstractGoTween MasteryOnyxCompleteTween()
    {
        return masteryTierTween();
    }

    /// <summary>
    /// The medal shrinks away, turns into the one for the current Mastery and pops back.
    /// </summary>
    private GoTweenChain masteryTierTween()
    {
        GoTweenChain chain = new GoTweenChain();
        chain.autoRemoveOnComplete = true;
        chain.append(new GoTween(MasteryMedal, 0.2f, new GoTweenConfig().scale(0f).setEaseType(GoEaseType.BackIn).onComplete(a => {
            Mastery = _mastery;
        })));
        chain.append(new GoTween(MasteryMedal, 0.15f, new GoTweenConfig().scale(1.3f).setEaseType(GoEaseType.QuadOut)));
        chain.append(new GoTween(MasteryMedal, 0.1f, new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadIn)));
        return chain;
    }

    private void showMastery(int tier, int stars)
    {
        for (int i = 0; i < MasteryTiers.Length; i++)
        {
            MasteryTiers[i].SetActive(i == tier);
        }
        for (int i = 0; i < MasteryStars.Length; i++)
        {
            MasteryStars[i].SetActive(tier != TIER_COMPLETE && i < stars);
        }
    }

    #endregion

    #region Unlocking

    public IEnumerator ShowOutPathRoutine()
    {
        yield return StartCoroutine(revealDots(PathOutDots));
    }

    public IEnumerator ShowInPathRoutine()
    {
        yield return StartCoroutine(revealDots(PathInDots));
    }

    /// <summary>
    /// The lock pops and shrinks away; the node is then unlocked with its medal.
    /// </summary>
    public IEnumerator UnlockRoutine()
    {
        GoTweenChain chain = new GoTweenChain();
        chain.autoRemoveOnComplete = true;
        chain.append(new GoTween(Lock.transform, 0.15f, new GoTweenConfig().scale(1.2f).setEaseType(GoEaseType.QuadOut)));
        chain.append(new GoTween(Lock.transform, 0.2f, new GoTweenConfig().scale(0f).setEaseType(GoEaseType.BackIn)));
        chain.play();
        yield return new WaitForSeconds(chain.duration);

        IsLocked = false;
        Mastery = _mastery;
    }

    /// <summary>
    /// Dots appear one after another, 0.1 seconds apart.
    /// </summary>
    private IEnumerator revealDots(GameObject[] dots)
    {
        foreach (GameObject dot in dots)
        {
            dot.SetActive(true);
            dot.transform.localScale = Vector3.zero;
            Go.addTween(new GoTween(dot.transform, 0.1f, new GoTweenConfig().scale(1f).setEaseType(GoEaseType.BackOut)));
            yield return new WaitForSeconds(0.1f);
        }
    }

    private void setDots(GameObject[] dots, bool visible)
    {
        foreach (GameObject dot in dots)
        {
            dot.SetActive(visible);
        }
    }

    #endregion
}
