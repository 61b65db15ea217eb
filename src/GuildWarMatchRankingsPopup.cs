/*
 * Shows the current guild war match rankings for the player's guild or the opponent, in a panel
 * placed on that side of the screen. Init mirrors the layout and colors by side and starts with
 * the tab strip shown and the panel hidden. OnShow hides the source tab, sets the badge from the
 * current match, clears the texts and shows loading; OnAfterShow fetches the rankings and builds
 * the rows. The pop tweens swap the tab strip and the panel mid-slide, and OnHide shows the source
 * tab again. Init has to run first, since OnShow and OnHide use the stored tab.
 */
using System;
using System.Collections.Generic;
using LanviMex.Data;
using UnityEngine;

public class GuildWarMatchRankingsPopup : Popup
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
		/// False places the popup on the left with blue sprites; true places it on the right with
		/// red ones.
		/// </summary>
		private bool forOpponent;
		/// <summary>
		/// Source tab, hidden while open and restored in OnHide.
		/// </summary>
		private GameObject tab;
		/// <summary>
		/// Handed to each row's initialize call.
		/// </summary>
		private ServiceEventData _event;

		// Methods
		public GuildWarMatchRankingsPopup Init(ServiceEventData eventData, bool opponent, GameObject sourceTab)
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
				// Tabs use Panel's y and z, with x at -2.85 on the own side and 2.85 on the
				// opponent side.
				this.Tabs.transform.localPosition = new Vector3((!this.forOpponent) ? -2.85f : 2.85f, this.Panel.transform.localPosition.y, this.Panel.transform.localPosition.z);
				this.Panel.transform.localPosition = new Vector3((!this.forOpponent) ? -2.85f : 2.85f, this.Panel.transform.localPosition.y, this.Panel.transform.localPosition.z);
				// Child offsets mirror with the side. For example, the opponent layout gives inner
				// panel x -0.65 and badge and frame x 1.9.
				this.InnerPanel.transform.localPosition = new Vector3((!this.forOpponent) ? 0.65f : -0.65f, this.InnerPanel.transform.localPosition.y, this.InnerPanel.transform.localPosition.z);
				this.BadgeIcon.transform.localPosition = new Vector3((!this.forOpponent) ? -1.9f : 1.9f, this.BadgeIcon.transform.localPosition.y, this.BadgeIcon.transform.localPosition.z);
				this.BadgeIconFrame.transform.localPosition = new Vector3((!this.forOpponent) ? -1.9f : 1.9f, this.BadgeIconFrame.transform.localPosition.y, this.BadgeIconFrame.transform.localPosition.z);
				// Left and right margins swap between 0.8/0.1 and 0.1/0.8, so the name keeps clear
				// of the badge on its side.
				this.GuildNameText.margin = new Vector4((!this.forOpponent) ? 0.8f : 0.1f, 0f, (!this.forOpponent) ? 0.1f : 0.8f, 0f);
				this.Panel.SetSprite((!this.forOpponent) ? "dialog_blue" : "dialog_red");
				this.InnerPanel.SetSprite((!this.forOpponent) ? "dialog_darkInt" : "dialog_redInt");
				this.Tabs.SetActive(true);
				// Hidden here; the pop-in tween shows it and hides Tabs.
				this.Panel.gameObject.SetActive(false);
				return this;
		}

		public override void OnShow()
		{
				base.OnShow();
				this.tab.SetActive(false);
				this.IsTouchEnabled = true;
				// Both icons are read from CurrentGuildWar.GuildWarData.CurrentMatch, picking the
				// player or opponent field by side.
				int icon = (!this.forOpponent) ? Managers.GuildWar.CurrentGuildWar.GuildWarData.CurrentMatch.PlayerGuildIcon : Managers.GuildWar.CurrentGuildWar.GuildWarData.CurrentMatch.OpponentGuildIcon;
				this.BadgeIcon.SetSprite(Managers.Guild.GetIcon(icon).Name);
				this.GuildNameText.text = string.Empty;
				this.MessageText.text = string.Empty;
				// Loading shows until the callback answers.
				this.Loading.SetActive(true);
				this.NoEntriesMessage.SetActive(false);
				this.MemberListContainer.Clear();
		}

		public override void OnAfterShow()
		{
				base.OnAfterShow();
				Managers.GuildWar.GetCurrentMatchRankings(this.forOpponent, delegate(GetRankingsResponse response) {
						// Hidden before the result check, so a failed call leaves empty texts and
						// no rows.
						this.Loading.SetActive(false);
						if (response.Response.Result) {
								this.GuildNameText.text = response.Name;
							this.MessageText.text = response.Note;
								// Uses the full Rankings count, which still includes Rank 0
								// entries that are skipped below.
								this.NoEntriesMessage.SetActive(response.Rankings.Count == 0);
								using (List<ServiceRankLeaderboardData>.Enumerator enumerator = response.Rankings.GetEnumerator()) {
										while (enumerator.MoveNext()) {
												ServiceRankLeaderboardData data = enumerator.Current;
												// Rank 0 entries are left out of the list.
												if (data.Rank != 0) {
														LeaderboardEntryView leaderboardEntryView = UnityEngine.Object.Instantiate<GameObject>(this.GuildMemberEntryPrefab).GetComponent<LeaderboardEntryView>();
														leaderboardEntryView.initialize(data, this._event, this.forOpponent, false, 0);
														leaderboardEntryView.transform.SetParent(this.MemberListContainer.transform, false);
														// Flags the row for the current player by UserId.
														leaderboardEntryView.IsPlayer = (data.UserId == Managers.Player.UserID);
														this.MemberListContainer.AddLayout(leaderboardEntryView.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
												}
										}
								}
								// Set after all rows are in, then the container y is reset to 0 so
								// the list starts at the top.
								this.MemberListScroller.ContentLength = this.MemberListContainer.GetInnerSize().y;
								this.MemberListContainer.transform.localPosition = new Vector3(this.MemberListContainer.transform.localPosition.x, 0f, this.MemberListContainer.transform.localPosition.z);
						}
				});
		}

		public override void OnHide()
		{
				// Shows the source tab again before the base hide.
				this.tab.SetActive(true);
				base.OnHide();
		}

		public override AbstractGoTween PopInAnimation()
		{
				Go.killAllTweensWithTarget(this.Panel.transform);
				GoTweenChain goTweenChain = new GoTweenChain();
				goTweenChain.autoRemoveOnComplete = true;
				// Relative slides: own side -0.3, +5.5, -0.5 for a net +4.7; the opponent side
				// uses the mirror, -4.7.
				goTweenChain.append(new GoTween(this.ContentContainer, 0.1f, new GoTweenConfig().localPosition(new Vector3((!this.forOpponent) ? -0.3f : 0.3f, 0f, 0f), true).setEaseType(GoEaseType.QuadOut), null));
				GoTween t = new GoTween(this.ContentContainer, 0.15f, new GoTweenConfig().localPosition(new Vector3((!this.forOpponent) ? 5.5f : -5.5f, 0f, 0f), true).setEaseType(GoEaseType.QuadIn), null);
				// The tab strip and the panel swap as the long slide starts.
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
				// Own side +0.5, -5.5, +0.3, a net -4.7 that cancels the pop-in.
				goTweenChain.append(new GoTween(this.ContentContainer, 0.1f, new GoTweenConfig().localPosition(new Vector3((!this.forOpponent) ? 0.5f : -0.5f, 0f, 0f), true).setEaseType(GoEaseType.QuadOut), null));
				GoTween t = new GoTween(this.ContentContainer, 0.15f, new GoTweenConfig().localPosition(new Vector3((!this.forOpponent) ? -5.5f : 5.5f, 0f, 0f), true).setEaseType(GoEaseType.QuadIn), null);
				// The tab strip is restored when the long slide completes.
				t.setOnCompleteHandler(delegate(AbstractGoTween a) {
						this.Tabs.SetActive(true);
						this.Panel.gameObject.SetActive(false);
				});
				goTweenChain.append(t);
				goTweenChain.append(new GoTween(this.ContentContainer, 0.1f, new GoTweenConfig().localPosition(new Vector3((!this.forOpponent) ? 0.3f : -0.3f, 0f, 0f), true).setEaseType(GoEaseType.QuadOut), null));
				return goTweenChain;
		}
}
