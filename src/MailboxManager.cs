using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DorvaDex.Data;

/// <summary>
/// The player's mail (mail_messages): reading, claiming attached rewards and deleting. A mail is
/// identified by its id and type together. MAILBOX_UPDATED is broadcast whenever the mail
/// changes.
/// </summary>
[AddComponentMenu("Tyrant/Managers/Mailbox Manager")]
public class MailboxManager : GameManager
{
	/// <summary>
	/// Values of ServiceMailData.Status.
	/// </summary>
	public static class MailStatus
	{
		public const int New = ServiceMailData.STATUS_UNREAD;
		public const int Read = ServiceMailData.STATUS_READ;
		public const int Claimed = ServiceMailData.STATUS_CLAIMED;
	}

	private List<ServiceMailData> _mail = new List<ServiceMailData>();
	private readonly HashSet<string> _knownMail = new HashSet<string>();

	/// <summary>
	/// Set when unread mail not seen before arrives; the mailbox popup clears it when shown.
	/// </summary>
	public bool HasNewMail { get; set; }

	public bool IsMailEnabled
	{
		get { return Managers.Player.ConfigData != null && !Managers.Player.ConfigData.MailboxDisabled; }
	}

	public override void Startup()
	{
		_status = TManagerStatus.Started;
	}

	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}

	public override void OnAPIResponse(JSONObject json)
	{
		if (json.HasField("mail_messages"))
		{
			_mail = json.ToJSONList<ServiceMailData>("mail_messages");
			foreach (ServiceMailData mail in _mail)
			{
				if (_knownMail.Add(Key(mail.MailID, mail.Type)) && mail.Status == MailStatus.New)
				{
					HasNewMail = true;
				}
			}
			Messenger.Broadcast("MAILBOX_UPDATED");
		}
	}

	private static string Key(int mailID, int mailType)
	{
		return mailType + "-" + mailID;
	}

	public List<ServiceMailData> GetAllMail()
	{
		return new List<ServiceMailData>(_mail);
	}

	public ServiceMailData GetMail(int mailID, int mailType)
	{
		return _mail.Find(x => x.MailID == mailID && x.Type == mailType);
	}

	/// <summary>
	/// Asks the server for the mail; it arrives as mail_messages.
	/// </summary>
	public void GetMailMessages()
	{
		StartCoroutine(Service.GetMailMessages(null));
	}

	public void MarkMessageRead(int mailID, int mailType)
	{
		ServiceMailData mail = GetMail(mailID, mailType);
		if (mail != null && mail.Status == MailStatus.New)
		{
			mail.Status = MailStatus.Read;
		}
		StartCoroutine(Service.MarkMessageRead(mailID, mailType, null));
	}

	/// <summary>
	/// Claims the mail's rewards; on success the mail counts as claimed.
	/// </summary>
	public void ClaimMessageRewards(int mailID, int mailType, Action<MailboxRewardsResponse> callback)
	{
		StartCoroutine(Service.ClaimMessageRewards(mailID, mailType, response => {
			if (response.Response.Result)
			{
				ServiceMailData mail = GetMail(mailID, mailType);
				if (mail != null)
				{
					mail.Status = MailStatus.Claimed;
				}
				Messenger.Broadcast("MAILBOX_UPDATED");
			}
			if (callback != null)
			{
				callback(response);
			}
		}));
	}

	/// <summary>
	/// Deletes the mail; on success it leaves the list.
	/// </summary>
	public void DeleteMessage(int mailID, int mailType, Action<MailboxResponse> callback)
	{
		StartCoroutine(Service.DeleteMessage(mailID, mailType, response => {
			if (response.Response.Result)
			{
				_mail.RemoveAll(x => x.MailID == mailID && x.Type == mailType);
				Messenger.Broadcast("MAILBOX_UPDATED");
			}
			if (callback != null)
			{
				callback(response);
			}
		}));
	}
}
