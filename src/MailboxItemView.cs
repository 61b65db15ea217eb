using System;
using TMPro;
using UnityEngine;

/// <summary>
/// A mail in the mailbox list, and the mail opened beside it: icon, subject, message and date,
/// marked while unread or holding a reward to claim.
/// </summary>
public class MailboxItemView : MonoBehaviour
{
    public AssetPrefab Icon;
    public TextMeshPro SubjectText;
    public TextMeshPro MessageText;
    public TextMeshPro DateText;
    public GameObject NewIndicator;
    public GameObject RewardIndicator;
    public GameObject SelectedFrame;

    private Action<ServiceMailData> _onTap;

    public ServiceMailData model { get; private set; }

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

    public void Init(ServiceMailData mail)
    {
        model = mail;
        SubjectText.text = mail.Subject;
        MessageText.text = mail.Message;
        // The mail time is in unix seconds and is shown as a local date.
        DateText.text = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(mail.Time).ToLocalTime().ToShortDateString();
        Icon.LoadAsset(mail.IconAsset, "Prefabs/", "Prefabs/LoadWheel");

        if (NewIndicator != null)
        {
            NewIndicator.SetActive(mail.Status == ServiceMailData.STATUS_UNREAD);
        }
        if (RewardIndicator != null)
        {
            RewardIndicator.SetActive(mail.IsClaimable);
        }
    }

    public void SetOnTap(Action<ServiceMailData> onTap)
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
