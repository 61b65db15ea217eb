/*
 * Shows a list of campaign chapters, scrolled to the selected one, and passes a tapped chapter
 * index to the callback set with SetOnAction; touch turns off after a choice and back on at the
 * next show.
 */
using System;
using System.Collections.Generic;
using LanviMex;
using LanviMex.Data;
using LanviMex.Utils;
using UnityEngine;

public class ChapterSelectPopup : Popup
{
	public ChapterList Chapters;

	private Action<int> _OnAction;

	public ChapterSelectPopup Init(List<LanviMex.Data.Campaign> campaigns, int selectedIndex = 0)
	{
		this.Init();
		this.Chapters.SetChapters(campaigns);
		this.Chapters.SelectedIndex = selectedIndex;
		this.Chapters.ScrollToChapter(selectedIndex);
		this.Chapters.SetOnAction(delegate(int index)
		{
			this.OnAction(index);
		});
		return this;
	}

	public override void OnShow()
	{
		base.OnShow();
		this.IsTouchEnabled = true;
	}

	public override void OnHide()
	{
		this.IsTouchEnabled = false;

		base.OnHide();
	}

	public void SetOnAction(Action<int> callback)
	{
		this._OnAction = callback;
	}

	/// <summary>
	/// Touch is disabled only when a callback exists, which blocks further taps until OnShow runs
	/// again.
	/// </summary>
	private void OnAction(int index)
	{
		if (this._OnAction != null)
		{
			this.IsTouchEnabled = false;
			this._OnAction(index);
		}
	}
}
