/*
 * Shows a guild war match result. Init picks the victory, defeat or message view from the result
 * code and fills the leader slots for wins and losses. OnAfterShow hides Continue and runs
 * ShowRoutine. ShowRoutine plays leader expressions, shows Continue after 0.5 s and hides the
 * popup 2 s later. OnHide stops every coroutine, including that pending auto-hide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanviMex.Data;
using UnityEngine;

public class GuildWarMatchResultPopup : Popup
{
		public GameObject ContinueButton;
		public GameObject ResultDisplay;

		public GameObject VictoryDisplay;

		public GameObject DefeatDisplay;

		public TMPro.TextMeshPro GuildNameText;

		public GameObject MessageText;

		public LeaderIsland[] PlayerLeaders;

		public GameObject[] PlayerInfos;

		public TMPro.TextMeshPro[] PlayerNameTexts;

		public AssetPrefab[] PlayerPointsAssets;

		public TMPro.TextMeshPro[] PlayerPointsTexts;


		/// <summary>
		/// Result code from the match data: 1 shows victory, 2 shows defeat, and any other value
		/// shows only the message.
		/// </summary>
		private int result;

		// Methods
		public GuildWarMatchResultPopup Init(ServiceGuildWarMatchData data, ServiceEventData eventData)
		{
				this.Init();
				base.ShowSound = string.Empty;
				base.HideSound = string.Empty;
				this.result = data.Result;
				this.GuildNameText.text = Managers.Guild.Guild.Name;

				switch (this.result) {
				case 1:
						this.ResultDisplay.SetActive(true);
						this.VictoryDisplay.SetActive(true);
						this.DefeatDisplay.SetActive(false);
						this.MessageText.SetActive(false);
						this.InitializePlayerLeaders(data, eventData);
						break;

				case 2:
						this.ResultDisplay.SetActive(true);
						this.VictoryDisplay.SetActive(false);
						this.DefeatDisplay.SetActive(true);
						this.MessageText.SetActive(false);
						this.InitializePlayerLeaders(data, eventData);
						break;

				// For any other code, the leader slots are not initialized.
				default:
						this.ResultDisplay.SetActive(false);
						this.MessageText.SetActive(true);
						break;
				}

				return this;
		}

		public override void OnAfterShow()
		{
				base.OnAfterShow();
				this.ContinueButton.SetActive(false);
				base.StartCoroutine(this.ShowRoutine());
		}

		public IEnumerator ShowRoutine()
		{
				// Only active slots with a loaded model animate. A result of 1 gives the victory
				// expression, and anything else gives defeat.
				foreach (LeaderIsland island in this.PlayerLeaders) {
						if (island.gameObject.activeSelf && island.model != null) {
								if (this.result == 1) {
										base.StartCoroutine(island.ShowExpression(LeaderIsland.Expression.victory, 0f));
								} else {
										base.StartCoroutine(island.ShowExpression(LeaderIsland.Expression.defeat, 0f));
								}
						}
				}

				// Continue appears at 0.5 s and the popup hides itself at 2.5 s.
				yield return new WaitForSeconds(0.5f);
				this.ContinueButton.SetActive(true);

				yield return new WaitForSeconds(2f);
				this.Hide();
		}

		public override void OnHide()
		{
				// Stops the expression coroutines and the pending auto-hide, all started on this
				// behaviour.
				base.StopAllCoroutines();
				base.OnHide();
		}

		private void InitializePlayerLeaders(ServiceGuildWarMatchData data, ServiceEventData eventData)
		{
				// Slots past the data count are hidden. For example, with 3 slots and 2 leaders,
				// slot 2 is hidden. The parallel arrays need at least as many entries as
				// PlayerLeaders.
				for (int i = 0; i < this.PlayerLeaders.Length; i++) {
						if (i < data.PlayerLeaders.Count) {
								Card cardByID = Managers.Card.GetCardByID(data.PlayerLeaders[i].Commander.UnitId);
								this.PlayerLeaders[i].Init(cardByID, 1, 0);
								this.PlayerLeaders[i].gameObject.SetActive(true);
								// Points art loads only when the event supplies a points asset.
								if (eventData.PointsAsset != null) {
										this.PlayerPointsAssets[i].LoadAsset(eventData.PointsAsset, "Prefabs/", "Prefabs/LoadWheel");
								}
								this.PlayerNameTexts[i].text = data.PlayerLeaders[i].Name;
								// An empty Stat shows as "0".
								this.PlayerPointsTexts[i].text = ((!(data.PlayerLeaders[i].Stat != string.Empty)) ? "0" : data.PlayerLeaders[i].Stat);
								this.PlayerInfos[i].SetActive(true);
						} else {
								this.PlayerLeaders[i].gameObject.SetActive(false);
								this.PlayerInfos[i].SetActive(false);
						}
				}
		}

}
