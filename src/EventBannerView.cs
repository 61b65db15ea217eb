using System;
using TMPro;
using UnityEngine;
using LanviMex.Utils;
using static DorvaDex.AbstractManagers;

/// <summary>
/// An event's news banner: its picture, name, description and the time it has left. The same
/// view serves as a list entry and as the detail panel.
/// </summary>
public class EventBannerView : MonoBehaviour
{
    public AssetPrefab Image;
    public TextMeshPro NameText;
    public TextMeshPro DescriptionText;
    public TextMeshPro TimeText;
    public GameObject SelectedFrame;

    private Action<EventBannerView> _onTap;
    private long _shownSeconds = -1;

    public ServiceEventData model { get; private set; }

    public bool IsSelected
    {
        get { return SelectedFrame != null && SelectedFrame.activeSelf; }
        set
        {
            if (SelectedFrame != null)
            {
                SelectedFrame.SetActive(value);
            }
        }
    }

    public void initialize(ServiceEventData data)
    {
        model = data;
        NameText.text = model.Name;
        if (DescriptionText != null)
        {
            DescriptionText.text = model.Desc;
        }
        if (model.ImagePrefab != null)
        {
            Image.LoadAsset(model.ImagePrefab, "Prefabs/", "Prefabs/LoadWheel");
        }
        _shownSeconds = -1;
        Update();
    }

    /// <summary>
    /// The countdown is redrawn once a second.
    /// </summary>
    void Update()
    {
        if (model == null || TimeText == null)
        {
            return;
        }
        long left = model.EndTime - (long)GameTime.seconds;
        if (left != _shownSeconds)
        {
            _shownSeconds = left;
            TimeText.ShowCountdown(left, LocalizationUtil.LocalizeUI("Ended"));
        }
    }

    public void SetOnTap(Action<EventBannerView> onTap)
    {
        _onTap = onTap;
    }

    public void OnTap()
    {
        if (_onTap != null)
        {
            _onTap(this);
        }
    }
}
