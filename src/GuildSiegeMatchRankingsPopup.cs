/*
 * Shows the current siege match rankings for either the player's guild or the opponent, in a panel
 * on the matching screen side. Init mirrors every position, margin and sprite by side and leaves
 * the tab strip visible with the panel hidden. OnShow hides the caller's source tab, sets the
 * badge and shows the loading state, and OnAfterShow requests the rankings and fills the list. The
 * tween chains swap the tab strip for the panel while sliding, and OnHide restores the source tab.
 * Init must run before Show, because OnShow uses the stored tab.
 */
using System;
using System.Collections.Generic;
using LanviMex.Data;
using LanviMex.Utils;
using UnityEngine;

public class GuildSiegeMatchRankingsPopup : Popup
{
		public tk2dCameraAnchor CameraAnchor;
		public Transform ContentContainer;
		public GameObject Tabs;
		public tk2dSlicedSprite Panel;
		public tk2dSlicedSprite InnerPanel;
		public tk2dSprite BadgeIcon;
		public GameObject BadgeIconFrame;
		public TMPro.TextMeshPro GuildNameText;
		public TMPro.TextMeshPro MessageText;
		public tk2dUIScrollableArea MemberListScroller;
		public tk2dUILayoutContainerSizer MemberListContainer;
		public GameObject Loading;
		public GameObject NoEntriesMessage;
		public GameObject GuildMemberEntryPrefab;
		/// <summary>
		/// Picks the side: false lays out on the left in blue, true on the right in red.
		/// </summary>
		private bool forOpponent;
		/// <summary>
		/// The caller's tab object. It is hidden while this popup is open and shown again in
		/// OnHide.
		/// </summary>
		private GameObject tab;

		/// <summary>
		/// Passed through to each leaderboard row.
		/// </summary>
		private ServiceEventData _event;

		// Methods
		public GuildSiegeMatchRankingsPopup Init(ServiceEventData eventData, bool opponent, GameObject sourceTab)
		{
				this.Init();
				this.forOpponent = opponent;
				this.tab = sourceTab;
				this._event = eventData;
				base.PopAnimation = Popup.TPopAnimation.Custom;
				base.ShowSound = "UI/cardbabies_swipe";
				base.HideSound = "UI/cardbabies_swipe";
				this.CameraAnchor.AnchorCamera = Managers.Popup.V2Camera;
				this.CameraAnchor.AnchorPoint = ((!this.forOpponent) ? tk2dBaseSprite.Anchor.MiddleLeft : tk2dBaseSprite.Anchor.MiddleRight);
				// Tabs take their x from the side and their y and z from Panel. For example, the
				// own-guild layout puts both at x -2.85, and the opponent layout at 2.85.
				this.Tabs.transform.localPosition = new Vector3((!this.forOpponent) ? -2.85f : 2.85f, this.Panel.transform.localPosition.y, this.Panel.transform.localPosition.z);
				this.Panel.transform.localPosition = new Vector3((!this.forOpponent) ? -2.85f : 2.85f, this.Panel.transform.localPosition.y, this.Panel.transform.localPosition.z);
				// The inner panel, badge and frame use the opposite sign to the panel or the same
				// sign. For example, the own side gives inner panel x 0.65 and badge x -1.9.
				this.InnerPanel.transform.localPosition = new Vector3((!this.forOpponent) ? 0.65f : -0.65f, this.InnerPanel.transform.localPosition.y, this.InnerPanel.transform.localPosition.z);
				this.BadgeIcon.transform.localPosition = new Vector3((!this.forOpponent) ? -1.9f : 1.9f, this.BadgeIcon.transform.localPosition.y, this.BadgeIcon.transform.localPosition.z);
				this.BadgeIconFrame.transform.localPosition = new Vector3((!this.forOpponent) ? -1.9f : 1.9f, this.BadgeIconFrame.transform.localPosition.y, this.BadgeIconFrame.transform.localPosition.z);
				// Margins (left, top, right, bottom) are 0.8/0.1 on the own side and 0.1/0.8 on
				// the opponent side, leaving room on the side where the badge sits.
				this.GuildNameText.margin = new Vector4((!this.forOpponent) ? 0.8f : 0.1f, 0f, (!this.forOpponent) ? 0.1f : 0.8f, 0f);
				this.Panel.SetSprite((!this.forOpponent) ? "dialog_blue" : "dialog_red");
				this.InnerPanel.SetSprite((!this.forOpponent) ? "dialog_darkInt" : "dialog_redInt");
				this.Tabs.SetActive(true);
				// The panel starts hidden. PopInAnimation shows it when its main slide begins.
				this.Panel.gameObject.SetActive(false);
				return this;
		}

		public override void OnShow()
		{
				base.OnShow();
				this.tab.SetActive(false);
				this.IsTouchEnabled = true;
				// The badge comes from the player's guild or from SiegeStatus.OpponentGuildIcon.
				int icon = (!this.forOpponent) ? Managers.Guild.Guild.Icon : Managers.GuildSiege.SiegeStatus.OpponentGuildIcon;
				this.BadgeIcon.SetSprite(Managers.Guild.GetIcon(icon).Name);
				this.GuildNameText.text = string.Empty;
				this.MessageText.text = string.Empty;
				// Loading stays visible until the rankings callback runs.
				this.Loading.SetActive(true);
				this.NoEntriesMessage.SetActive(false);
				this.MemberListContainer.Clear();
		}

		public override void OnAfterShow()
		{
				base.OnAfterShow();
				Managers.GuildSiege.GetGuildSiegeCurrentMatchRankings(this.forOpponent, delegate(GetRankingsResponse response) {
						// Loading is hidden even on failure. On failure the texts and the list
						// stay empty.
						this.Loading.SetActive(false);
						if (response.Response.Result) {
								this.GuildNameText.text = response.Name;
								this.MessageText.text = response.Note;
								// Based on the raw count, before the Rank 0 filter below.
								this.NoEntriesMessage.SetActive(response.Rankings.Count == 0);
								using (List<ServiceRankLeaderboardData>.Enumerator enumerator = response.Rankings.GetEnumerator()) {
										while (enumerator.MoveNext()) {
												ServiceRankLeaderboardData data = enumerator.Current;
												// Entries with Rank 0 get no row.
												if (data.Rank != 0) {
														LeaderboardEntryView leaderboardEntryView = UnityEngine.Object.Instantiate<GameObject>(this.GuildMemberEntryPrefab).GetComponent<LeaderboardEntryView>();
														leaderboardEntryView.initialize(data, this._event, this.forOpponent, false, 0);
														leaderboardEntryView.transform.SetParent(this.MemberListContainer.transform, false);
														// Marks the row whose UserId equals the current
														// player's.
														leaderboardEntryView.IsPlayer = (data.UserId == Managers.Player.UserID);
														this.MemberListContainer.AddLayout(leaderboardEntryView.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
												}
										}
								}
								this.MemberListScroller.ContentLength = this.MemberListContainer.GetInnerSize().y;
								// Resetting y to 0 returns the list to its top after the content
								// length changes.
								this.MemberListContainer.transform.localPosition = new Vector3(this.MemberListContainer.transform.localPosition.x, 0f, this.MemberListContainer.transform.localPosition.z);
						}
				});
		}

		public override void OnHide()
		{
				// Restores the source tab before the base hide logic runs.
				this.tab.SetActive(true);
				base.OnHide();
		}

		public override AbstractGoTween PopInAnimation()
		{
				Go.killAllTweensWithTarget(this.Panel.transform);
				GoTweenChain goTweenChain = new GoTweenChain();
				goTweenChain.autoRemoveOnComplete = true;
				// Relative moves on ContentContainer. On the own side they are -0.3, then +5.5,
				// then -0.5, a net +4.7; the opponent side mirrors this to -4.7.
				goTweenChain.append(new GoTween(this.ContentContainer, 0.1f, new GoTweenConfig().localPosition(new Vector3((!this.forOpponent) ? -0.3f : 0.3f, 0f, 0f), true).setEaseType(GoEaseType.QuadOut), null));
				GoTween t = new GoTween(this.ContentContainer, 0.15f, new GoTweenConfig().localPosition(new Vector3((!this.forOpponent) ? 5.5f : -5.5f, 0f, 0f), true).setEaseType(GoEaseType.QuadIn), null);
				// The swap happens when the long slide begins, so the panel replaces the tab strip
				// as it moves.
				t.setOnBeginHandler(delegate(AbstractGoTween a) {
						this.Tabs.SetActive(false);
						this.Panel.gameObject.SetActive(true);
				});
				goTweenChain.append(t);
				goTweenChain.append(new GoTween(this.ContentContainer, 0.1f, new GoTweenConfig().localPosition(new Vector3((!this.forOpponent) ? -0.5f : 0.5f, 0f, 0f), true).setEaseType(GoEaseType.QuadOut), null));
				return goTweenChain;
		}

		public override AbstractGoTween PopOutAnimation()
		{
				Go.killAllTweensWithTarget(this.Panel.transform);
				GoTweenChain goTweenChain = new GoTweenChain();
				goTweenChain.autoRemoveOnComplete = true;
				// Moves +0.5, then -5.5, then +0.3 on the own side, a net -4.7 that undoes the
				// pop-in offset.
				goTweenChain.append(new GoTween(this.ContentContainer, 0.1f, new GoTweenConfig().localPosition(new Vector3((!this.forOpponent) ? 0.5f : -0.5f, 0f, 0f), true).setEaseType(GoEaseType.QuadOut), null));
				GoTween t = new GoTween(this.ContentContainer, 0.15f, new GoTweenConfig().localPosition(new Vector3((!this.forOpponent) ? -5.5f : 5.5f, 0f, 0f), true).setEaseType(GoEaseType.QuadIn), null);
				// The tab strip comes back only after the long slide finishes, once the panel is
				// out of view.
				t.setOnCompleteHandler(delegate(AbstractGoTween a) {
						this.Tabs.SetActive(true);
						this.Panel.gameObject.SetActive(false);
				});
				goTweenChain.append(t);
				goTweenChain.append(new GoTween(this.ContentContainer, 0.1f, new GoTweenConfig().localPosition(new Vector3((!this.forOpponent) ? 0.3f : -0.3f, 0f, 0f), true).setEaseType(GoEaseType.QuadOut), null));
				return goTweenChain;
		}
}
