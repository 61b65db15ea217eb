using System;
using TMPro;
using UnityEngine;
using LanviMex.Utils;

/// <summary>
/// One reward tier or milestone in the event popup: its title and what it asks for, a rank range
/// and/or points. The popup highlights tiers the player has reached and marks the one it shows.
/// </summary>
public class EventRewardTier : MonoBehaviour
{
    public TextMeshPro TitleText;
    public GameObject RankRequirement;
    public TextMeshPro RankText;
    public GameObject PointsRequirement;
    public TextMeshPro PointsText;
    public GameObject Frame;
    public GameObject HighlightFrame;
    public GameObject SelectedFrame;

    private Action<ServiceEventRewardData> _onTap;

    public ServiceEventRewardData model { get; private set; }

    /// <summary>
    /// Frame and HighlightFrame are kept opposite, so exactly one of them shows.
    /// </summary>
    public bool IsHighlighted
    {
        get { return HighlightFrame.activeSelf; }
        set
        {
            Frame.SetActive(!value);
            HighlightFrame.SetActive(value);
        }
    }

    public bool IsSelected
    {
        get { return SelectedFrame.activeSelf; }
        set { SelectedFrame.SetActive(value); }
    }

    /// <summary>
    /// Ranks read "#3", or "#1-3" when a better bound MaxRank is given.
    /// </summary>
    public void init(ServiceEventRewardData rewardData, bool isMilestone)
    {
        model = rewardData;

        TitleText.text = LocalizationUtil.LocalizeUI(isMilestone ? "Milestone" : "Tier") + " " + model.Tier;

        if (RankRequirement != null)
        {
            RankRequirement.SetActive(model.MinRank > 0);
        }
        if (model.MinRank > 0)
        {
            RankText.text = (model.MaxRank > 0 && model.MaxRank < model.MinRank) ? string.Format("#{0}-{1}", model.MaxRank, model.MinRank) : "#" + model.MinRank;
        }

        if (PointsRequirement != null)
        {
            PointsRequirement.SetActive(model.MinPoints > 0);
        }
        if (model.MinPoints > 0)
        {
            PointsText.text = model.MinPoints.ToString();
        }

        IsHighlighted = false;
        IsSelected = false;
    }

    public void SetOnTap(Action<ServiceEventRewardData> onTap)
    {
        _onTap = onTap;
    }

    public void OnTap()
    {
        if (_onTap != null)
        {
            _onTap(model);
        }
    }
}
