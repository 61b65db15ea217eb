/*
 * Parses the startup reply into the user record, tasks, owned units keyed by UnitIndex, decks,
 * store and starter pack offers, battleground effects, active events, energy and stamina limits
 * and the minimum client version. Reward data is not kept on the object but saved as raw JSON text
 * in PlayerPrefs under "init_rewards". Per-player XP and an in-progress battle are read only when
 * their fields exist.
 */
using System.Collections.Generic;
using DorvaDex.Data;
using UnityEngine;

public class InitResponse : APIResponse
{
	/// <summary>
	/// Ordered by UnitIndex, which compares the wrapped integer; filled from "user_units" by
	/// DeserializeField.
	/// </summary>
	public readonly SortedDictionary<UnitIndex, InventoryCard> Cards = new SortedDictionary<UnitIndex, InventoryCard>();

	public ServiceUserData UserData { get; set; }

	public List<ServiceUserTaskData> UserTaskData { get; set; }

	public List<ServiceDeckData> Decks { get; set; }

	public List<ServiceStoreItemData> StoreItems { get; set; }

	public List<ServiceEventData> EventData { get; set; }

	public List<ServiceStarterPackData> StarterPacks { get; set; }

	public List<ServiceCombatBattlegroundEffectData> BattlegroundEffects { get; set; }

	public Dictionary<int, int> UserLevels { get; set; }

	public string PrevBattleData { get; set; }

	public int MaxEnergy { get; set; }

	public int MaxStamina { get; set; }

	public string iTunesAppID { get; set; }

	public int MinimumClientVersion { get; set; }

	public bool battleToResume { get; set; }

	public InitResponse()
	{
	}

	public InitResponse(JSONObject json)
		: base(json)
	{
		UserData = new ServiceUserData(json.GetField("user_data"));
		UserTaskData = json.ToJSONList<ServiceUserTaskData>("user_tasks");
		json.DeserializeField<SortedDictionary<UnitIndex, InventoryCard>>("user_units", ref Cards);
		Decks = json.ToJSONList<ServiceDeckData>("user_decks");
		StoreItems = json.ToJSONList<ServiceStoreItemData>("store_items");
		StarterPacks = json.ToJSONList<ServiceStarterPackData>("starter_packs");
		BattlegroundEffects = json.ToJSONList<ServiceCombatBattlegroundEffectData>("battleground_effect_data");
		battleToResume = json.ToJSONInt("battle_to_resume") > 0;
		MaxEnergy = json.ToJSONInt("max_energy");
		MaxStamina = json.ToJSONInt("max_stamina");
		MinimumClientVersion = json.ToJSONInt("client_version");
		iTunesAppID = json.ToJSONString("iTunesAppId");
		EventData = json.ToJSONList<ServiceEventData>("active_events");
		if (json.HasField("init_rewards"))
		{
			PlayerPrefs.SetString("init_rewards", json.GetField("init_rewards").ToString());
		}
		// Runs after the "init_rewards" check and writes the same PlayerPrefs key, so "rewards"
		// replaces "init_rewards" when both are sent.
		if (json.HasField("rewards"))
		{
			PlayerPrefs.SetString("init_rewards", json.GetField("rewards").ToString());
		}
		if (json.HasField("player_levels"))
		{
			UserLevels = new Dictionary<int, int>();
			// Each entry's key is parsed as an int, e.g. key "3" with xp 1200 gives UserLevels[3]
			// = 1200; Add throws on a repeated key.
			foreach (JSONObject item in json.GetField("player_levels").list)
			{
				UserLevels.Add(int.Parse(item.Key), item.ToJSONInt("xp"));
			}
		}
		if (json.HasField("active_battle_data"))
		{
			// Kept as raw JSON text and not parsed here.
			PrevBattleData = json.GetField("active_battle_data").ToString();
		}
	}

	public override string ToString()
	{
		return string.Format("[InitResponse: UserData={0}, Cards={1}]", UserData.ToString(), Cards.Count);
	}
}
