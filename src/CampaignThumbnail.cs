/*
 * A chapter thumbnail for campaign selection. The static Instantiate loads the prefab from
 * Resources and initializes it. The lock and highlight properties restyle the frame, and OnAction
 * either shows the locked message or passes the thumbnail's index to the stored callback.
 */
using System;
using LanviMex.Data;
using LanviMex.Utils;
using TMPro;
using UI = UnityEngine.UI;
using UnityEngine;

public class CampaignThumbnail : MonoBehaviour
{
	public UI.Image ThumbImage;
	public UI.Image LockImage;
	public TextMeshProUGUI TitleText;

	private Action<int> _OnAction = null;
	private bool _isLocked = false;
	private bool _IsHighlighted = false;


	public static CampaignThumbnail Instantiate(Campaign c, int i)
	{
		GameObject obj = Instantiate(Resources.Load("Prefabs/CampaignThumbnail")) as GameObject;
		CampaignThumbnail thumbnail = obj.GetComponent<CampaignThumbnail>();
		thumbnail.init(c, i);
		return thumbnail;
	}

	public Campaign model { get; private set; }
	public int index { get; private set; }

	public bool IsLocked
	{
		get
		{
			return _isLocked;
		}
		set
		{
			SetLocked(value);
		}
	}

	public bool IsHighlighted
	{
		get
		{
			return _IsHighlighted;
		}
		set
		{
			// The frame sprite is reloaded only when the highlight state actually changes.
			if (_IsHighlighted != value)
			{
				_IsHighlighted = value;

				if (_IsHighlighted)
				{
					GetComponent<UI.Image>().sprite = Resources.Load<Sprite>("Sprites/9-Sliced/yellowPopupFrame");
				}
				else
				{
					GetComponent<UI.Image>().sprite = Resources.Load<Sprite>("Sprites/9-Sliced/bluePopupFrame");
				}
			}
		}
	}

	public void init(Campaign c, int i)
	{
		model = c;
		index = i;

		Managers.Sprite.LoadSpriteFromBundle(ThumbImage, model.TerrainImage + "Thumb", model.BundleID, "placeholderIslandThumb");

		// The title is one-based: index 0 shows "Chapter 1".
		int index1based = index+1;
		TitleText.text = LocalizationUtil.LocalizeUI("Chapter")+" "+ index1based;
	}

	public void SetOnAction(Action<int> callback)
	{
		_OnAction = callback;
	}

	// button handler
	public void OnAction()
	{
		// A locked thumbnail never calls the callback. It only shows the completion message.
		if (IsLocked)
		{
 			Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/Complete Campaign Message"));
		}
		else if (_OnAction != null)
		{
			_OnAction(index);
		}		
	}

	private void SetLocked(bool locked)
	{
		_isLocked = locked;
		// Locking tints both the frame and the thumbnail gray and shows the lock icon. Unlocking
		// restores white.
		if (locked)
		{
			GetComponent<UI.Image>().color = Color.gray;
			ThumbImage.color = Color.gray;
		}
		else
		{
			GetComponent<UI.Image>().color = Color.white;
			ThumbImage.color = Color.white;
		}

		LockImage.gameObject.SetActive(locked);
	}
}
