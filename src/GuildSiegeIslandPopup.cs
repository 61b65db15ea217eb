/*
 * Shows one siege island as a panel sliding in from the right. Init stores the event, the location
 * and the side, sets the title, badge and battleground effect, and chooses which buttons are
 * visible from the siege phase. OnAfterShow then builds the defender rows and loads the island
 * terrain, so Init must run before the popup is shown. AttackIsland asks the server for a fight
 * and then either opens combat or offers the deck editor. DefendIsland sends the slot choice, then
 * reloads this slot from the siege status and redraws the defender rows.
 */
using System;
using System.Collections.Generic;
using LanviMex.Data;
using LanviMex.Utils;
using UnityEngine;

public class GuildSiegeIslandPopup : Popup
{
		public tk2dCameraAnchor CameraAnchor;
		public tk2dSlicedSprite Panel;
		public TMPro.TextMeshPro GuildNameText;
		public tk2dUIScrollableArea MemberListScroller;
		public tk2dUILayoutContainerSizer MemberListContainer;
		public GameObject Loading;
		public GameObject NoEntriesMessage;
		public tk2dUIProgressBar IslandHealth;
		public tk2dSprite BadgeIcon;
		public tk2dSprite BGESprite;
		public TMPro.TextMeshPro BGEText;
		public AssetPrefab Island;
		public tk2dUIUpDownButton AttackButton;
		public tk2dUIUpDownButton DefendButton;
		public TMPro.TextMeshPro[] DefendButtonText;
		public GameObject GuildMemberEntryPrefab;

		private ServiceEventData _event;
		/// <summary>
		/// Location for this slot. DefendIsland replaces it with the matching entry from
		/// SiegeStatus.Locations, so it can change while the popup is open.
		/// </summary>
		private	ServiceSiegeLocationData _locData;
		/// <summary>
		/// When true, the title reads as an attack island, and the buttons follow the opponent
		/// rules used in Init.
		/// </summary>
		private bool _isOpponent;

		// Methods
		public GuildSiegeIslandPopup Init(ServiceEventData eventData, ServiceSiegeLocationData locationData, bool isOpponent)
		{
				this.Init();
				this._event = eventData;
				this._locData = locationData;
				this._isOpponent = isOpponent;
				// Set to Custom alongside the PopInAnimation and PopOutAnimation overrides below.
				base.PopAnimation = Popup.TPopAnimation.Custom;
				base.ShowSound = "UI/cardbabies_swipe";
				base.HideSound = "UI/cardbabies_swipe";
				this.CameraAnchor.AnchorCamera = Managers.Popup.V2Camera;
				// Anchors the panel to the right edge of the V2 camera; the pop-in tween works
				// from there.
				this.CameraAnchor.AnchorPoint = tk2dBaseSprite.Anchor.MiddleRight;
				// Outside Battle, Attack is hidden and Defend shows only on the player's own
				// islands. In Battle, Attack shows only on opponent islands and Defend is hidden.
				// For example, an opponent island outside Battle shows neither button.
				TSiegePhase phase = Managers.GuildSiege.GetSiegePhase(this._event);
				if (phase != TSiegePhase.Battle) {
					this.AttackButton.gameObject.SetActive(false);
					this.DefendButton.gameObject.SetActive(!this._isOpponent);
				} else {
					this.AttackButton.gameObject.SetActive(this._isOpponent);
					this.DefendButton.gameObject.SetActive(false);
				}
				// Kept hidden until OnAfterShow starts loading the terrain asset.
				this.Island.gameObject.SetActive(false);
				this.MemberListContainer.Clear();
				// The badge uses the player's guild icon for both own and opponent islands.
				int icon = Managers.Guild.Guild.Icon;
				this.BadgeIcon.SetSprite(Managers.Guild.GetIcon(icon).Name);
				string text = LocalizationUtil.LocalizeUI("Defense Island #", null);
				if (isOpponent) {
					text = LocalizationUtil.LocalizeUI("Attack Island #", null);
				}
				// For example, SlotID 3 on an opponent island gives the localized "Attack Island
				// #" followed by "3".
				this.GuildNameText.text = text + this._locData.SlotID.ToString();
				this.Loading.SetActive(false);
				// Stays hidden here; UpdateIslandDefenders decides its state from the defender
				// count.
				this.NoEntriesMessage.SetActive(false);
				this.MemberListContainer.Clear();
				ServiceCombatBattlegroundEffectData battlegroundEffect = Managers.Combat.GetBattlegroundEffect(this._locData.Island.BattlegroundID);
				// A null effect means the island has none, and both the effect sprite and its text
				// are hidden.
				if (battlegroundEffect != null) {
						this.BGESprite.gameObject.SetActive(true);
						Managers.Sprite.LoadSprite<tk2dSprite>(this.BGESprite, battlegroundEffect.Asset.assetName, battlegroundEffect.Asset.assetBundleID);
						this.BGEText.gameObject.SetActive(true);
						this.BGEText.text = battlegroundEffect.Description;
				} else {
						this.BGESprite.gameObject.SetActive(false);
						this.BGEText.gameObject.SetActive(false);
				}
				return this;
		}
		public override void OnAfterShow()
		{
				base.OnAfterShow();
				// Defender rows are built first, and only then is the island shown and its terrain
				// loaded. LoadAsset gets a path prefix and a load-wheel prefab path.
				this.UpdateIslandDefenders();
				this.Island.gameObject.SetActive(true);
				this.Island.LoadAsset(this._locData.Island.Terrain, this._locData.Island.BundleID, "Prefabs/", "Prefabs/LoadWheel");
		}

		public override AbstractGoTween PopInAnimation()
		{
				// Stops any tween still running on the panel, so a quick reopen does not compete
				// with an earlier slide.
				Go.killAllTweensWithTarget(this.Panel.transform);
				this.Panel.transform.localPosition = new Vector3(2.6f, 0f, 0f);
				// Both moves are relative: from x 2.6, it goes -5.5 to -2.9 in 0.15 s, then +0.3
				// to -2.6 in 0.1 s.
				return new GoTweenChain().append(new GoTween(this.Panel.transform, 0.15f, new GoTweenConfig().localPosition(new Vector3(-5.5f, 0f, 0f), true).setEaseType(GoEaseType.QuadIn), null)).append(new GoTween(this.Panel.transform, 0.1f, new GoTweenConfig().localPosition(new Vector3(0.3f, 0f, 0f), true).setEaseType(GoEaseType.QuadOut), null));
		}

		public override AbstractGoTween PopOutAnimation()
		{
				Go.killAllTweensWithTarget(this.Panel.transform);
				// Relative moves: a 0.1 s nudge of -0.3, then a 0.15 s slide of +5.5 off to the
				// right.
				return new GoTweenChain().append(new GoTween(this.Panel.transform, 0.1f, new GoTweenConfig().localPosition(new Vector3(-0.3f, 0f, 0f), true).setEaseType(GoEaseType.QuadOut), null)).append(new GoTween(this.Panel.transform, 0.15f, new GoTweenConfig().localPosition(new Vector3(5.5f, 0f, 0f), true).setEaseType(GoEaseType.QuadIn), null));
		}

		/// <summary>
		/// Rebuilds the defender list from _locData and refreshes the health and button states.
		/// playerDefends ends up true when the current player is one of the defenders. It can be
		/// called again after a defend request to redraw.
		/// </summary>
		private void UpdateIslandDefenders()
		{
				// Clearing first keeps repeated calls from stacking duplicate rows.
				this.MemberListContainer.Clear();
				bool playerDefends = false;
				using (List<ServiceGuildMemberData>.Enumerator enumerator = this._locData.Defenders.GetEnumerator()) {
						while (enumerator.MoveNext()) {
								GuildSiegeIslandEntryView guildSiegeIslandEntryView = UnityEngine.Object.Instantiate<GameObject>(this.GuildMemberEntryPrefab).GetComponent<GuildSiegeIslandEntryView>();
								guildSiegeIslandEntryView.initializeForPlayer(enumerator.Current);
								// worldPositionStays is false, so each row keeps the prefab's
								// local transform under the container.
								guildSiegeIslandEntryView.transform.SetParent(this.MemberListContainer.transform, false);
								// An OR accumulation, so once any defender matches the player's
								// UserID the flag stays true.
								playerDefends = (enumerator.Current.UserID == Managers.Player.UserID || playerDefends);
								this.MemberListContainer.AddLayout(guildSiegeIslandEntryView.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
						}
				}
				// Measured only after all rows have been added, so the scroll length covers the
				// full list.
				this.MemberListScroller.ContentLength = this.MemberListContainer.GetInnerSize().y;
				this.IslandHealth.MaxValue = this._locData.MaxHealth;
				this.IslandHealth.Value = this._locData.Health;
				// For example, Health 40 and MaxHealth 100 show "HP: 40/100".
				this.IslandHealth.progressText.text = "HP: " + this._locData.Health + "/" + this._locData.MaxHealth;
				if (playerDefends) {
						// The button component, its tk2dUIItem and its up-state sprite are all
						// switched together, so the look and the input stay in step.
						this.DefendButton.enabled = false;
						this.DefendButton.GetComponent<tk2dUIItem>().enabled = false;
						this.DefendButton.upStateGO.transform.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("btn_green_dis");
				} else {
						this.DefendButton.enabled = true;
						this.DefendButton.GetComponent<tk2dUIItem>().enabled = true;
						this.DefendButton.upStateGO.transform.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("btn_green");
				}
				// With no defenders, the empty message shows and Attack is disabled. This changes
				// only whether the button is enabled; Init still decides whether it is visible.
				if (this._locData.Defenders.Count <= 0) {
						this.NoEntriesMessage.SetActive(true);
						this.AttackButton.enabled = false;
						this.AttackButton.GetComponent<tk2dUIItem>().enabled = false;
						this.AttackButton.upStateGO.transform.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("btn_red_dis");
				} else {
						this.NoEntriesMessage.SetActive(false);
						this.AttackButton.enabled = true;
						this.AttackButton.GetComponent<tk2dUIItem>().enabled = true;
						this.AttackButton.upStateGO.transform.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("btn_red");
				}
				TMPro.TextMeshPro[] defendButtonText = this.DefendButtonText;
				// Every label in DefendButtonText gets the same text.
				foreach (TMPro.TextMeshPro textMeshPro in defendButtonText) {
						if (playerDefends) {
								textMeshPro.text = "Defending";
						} else {
								textMeshPro.text = "Defend";
						}
				}
		}

		public void AttackIsland()
		{
				int island = this._locData.SlotID;
				// The loading popup stays up until the server answers, and the callback hides it
				// before checking the result.
				LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading...", null), null, null, false);
				Managers.GuildSiege.FightGuildSiege(island, delegate(GameServiceResponse x) {
						loading.Hide();
						// Any failed result is handled as an invalid deck.
						if (x.Response.Result) {
								Managers.Screen.NavigateTo(TScreen.Combat);
						} else {
								CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>(null);
								popup.Init(LocalizationUtil.LocalizeUI("Invalid Deck", null), LocalizationUtil.LocalizeUI("Your active deck is not valid.", null), LocalizationUtil.LocalizeUI("Edit Deck", null), "icon_pack1", null, false, false, string.Empty);
								// Navigation to EditDeck is placed in a hide handler registered
								// when the action fires. The screen changes only once the
								// call-to-action popup hides.
								popup.setOnAction(delegate(CallToActionPopup y) {
										popup.setOnHide(delegate(Popup a) {
												Managers.Screen.NavigateTo(TScreen.EditDeck);
										});
								});
								popup.Show();
						}
				});
		}

		public void DefendIsland()
		{
				Managers.GuildSiege.SelectUserGuildSiegeLocation(this._locData.SlotID, delegate(GameServiceResponse x) {
						// The predicate reads the old _locData.SlotID while Find runs, before the
						// assignment, so the same slot is looked up again. The response result is
						// not checked.
						this._locData = Managers.GuildSiege.SiegeStatus.Locations.Find((ServiceSiegeLocationData z) => z.SlotID == this._locData.SlotID);
						this.UpdateIslandDefenders();
				});
		}
}
