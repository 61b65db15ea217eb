using System;
using TMPro;
using UnityEngine;
using LanviMex.Utils;
using static DorvaDex.AbstractManagers;

/// <summary>
/// One challenge in the challenges list: its picture, name and the time it has left.
/// </summary>
public class ChallengeEntry : MonoBehaviour
{
    public AssetPrefab Image;
    public TextMeshPro NameText;
    public TextMeshPro TimeText;

    private Action _onTap;
    private long _shownSeconds = -1;

    public ServiceEventData model { get; private set; }

    public void initialize(ServiceEventData data)
    {
        model = data;
        // Named after its event, so a row of the list can be told apart (like the news banners).
        gameObject.name = "Challenge " + model.EventID;
        NameText.text = model.Name;
        if (model.ImagePrefab != null)
        {
            Image.LoadAsset(model.ImagePrefab, "Prefabs/", "Prefabs/LoadWheel");
        }
        _shownSeconds = -1;
    }

    /// <summary>
    /// The countdown is redrawn once a second.
    /// </summary>
    void Update()
    {
        if (model == null)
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

    public void SetOnTap(Action onTap)
    {
        _onTap = onTap;
    }

    public void OnTap()
    {
        if (_onTap != null)
        {
            _onTap();
        }
    }
}
