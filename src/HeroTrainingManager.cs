/*
 * Holds hero training data pushed in by API responses and forwards training and squad requests to
 * the game service. OnAPIResponse replaces the training cost table, the per-hero boost tables and,
 * when the squad belongs to the local player, the squad and its bonus totals. Each list is
 * replaced only when its field is present, so earlier values survive partial responses. Each
 * request method starts a service coroutine that reports through the caller's callback. Commander
 * lookups prefer the cached squad in Heroes and fall back to the deck manager until a squad for
 * the player has arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorvaDex.Data;
using UnityEngine;

public class HeroTrainingManager : GameManager
{
    [NonSerialized]
    public List<ServiceHeroTrainingData> HeroBoostLevels;
    [NonSerialized]
    public List<ServiceHeroTrainingBoostLevelData> PlayerBoostTotals;
    [NonSerialized]
    public List<ServiceHeroTrainingCostData> TrainingCosts;

    [NonSerialized]
    public List<ServiceDeckCommanderData> Heroes;

    /// <summary>
    /// Never reassigned in this class, so GetSquadHeroes always filters deck commanders by squad 1.
    /// </summary>
    private int _currentSquadID = 1;

    #region GameManager Overrides

    public override void Startup()
    {
        _status = TManagerStatus.Started;
    }

    public override void Shutdown()
    {
        _status = TManagerStatus.Shutdown;
    }

    public override void OnAPIResponse(DorvaDex.Data.JSONObject json)
    {
        if (json.HasField("training_levels"))
        {
            TrainingCosts = json.ToJSONList<ServiceHeroTrainingCostData>("training_levels");
        }

        if (json.HasField("hero_training_upgrades"))
        {
            HeroBoostLevels = json.ToJSONList<ServiceHeroTrainingData>("hero_training_upgrades");
        }

        if (json.HasField("user_hero_squad"))
        {
            List<ServiceDeckCommanderData> UserSquad = json.ToJSONList<ServiceDeckCommanderData>("user_hero_squad");

            // The squad is stored only when its first entry belongs to the logged-in player, so
            // another user's squad never overwrites the player's own data; an empty list is
            // ignored too.
            if (UserSquad.Count > 0 && UserSquad[0].UserID == Managers.Player.UserID)
            {
                Heroes = UserSquad;

                // Bonus totals are read only inside this branch, so they always arrive together
                // with the player's own squad and are ignored for other users.
                if (json.HasField("user_hero_squad_bonuses"))
                {
                    PlayerBoostTotals = json.ToJSONList<ServiceHeroTrainingBoostLevelData>("user_hero_squad_bonuses");
                }
            }
        }
    }

    #endregion

    #region Public Functions
    //----------------------
    // Public Functions
    //---------------------
    public bool IsSquadUnlocked()
    {
        // Reaching the configured rank exactly already counts as unlocked.
        return Managers.Arena.PlayerPvPData.Level >= Managers.Player.ConfigData.SquadUnlockRank;
    }

    public ServiceHeroTrainingCostData GetTrainingReqForLevel(int level)
    {
        // Cost entry IDs double as training levels. Returns null when no entry matches, and needs
        // training_levels to have arrived first, since TrainingCosts is null until then.
        return TrainingCosts.Find(x => x.ID == level);
    }

    public List<ServiceDeckCommanderData> GetSquadHeroes()
    {
        // Reads from the deck manager's commanders, not from the cached Heroes list.
        return Managers.Deck.Commanders.FindAll(x => x.SquadID == _currentSquadID);
    }

    public List<ServiceUserTaskData> GetCurrentTrainingTasks()
    {
        return Managers.Player.taskData.FindAll(x => x.Type == ServiceUserTaskData.TYPE_TRAINING);
    }

    /// <summary>
    /// The start, rush, ad speed-up and instant calls return nothing to wait on, so their results
    /// arrive only through the callback.
    /// </summary>
    public void StartHeroTraining(int heroId, System.Action<GameServiceResponse> callback)
    {
        StartCoroutine(GameManager.Service.StartHeroTraining(heroId, callback));
    }

    public void RushHeroTraining(int taskId, System.Action<GameServiceResponse> callback)
    {
        StartCoroutine(GameManager.Service.RushHeroTraining(taskId, callback));
    }

    public void SpeedUpHeroTrainingAd(int taskId, System.Action<RecordAdBoostResponse> callback)
    {
        StartCoroutine(GameManager.Service.SpeedUpHeroTrainingAd(taskId, callback));
    }

    public void InstantHeroTraining(int heroId, System.Action<GameServiceResponse> callback)
    {
        StartCoroutine(GameManager.Service.InstantHeroTraining(heroId, callback));
    }

    /// <summary>
    /// From here on the started Coroutine is returned, so a calling coroutine can yield until the
    /// request finishes.
    /// </summary>
    public Coroutine CompleteHeroTraining(int taskId, System.Action<GameServiceResponse> callback)
    {
        return StartCoroutine(GameManager.Service.CompleteHeroTraining(taskId, callback));
    }

    public Coroutine UpdateHeroTraining(System.Action<GameServiceResponse> callback)
    {
        return StartCoroutine(GameManager.Service.UpdateHeroTraining(callback));
    }

    public Coroutine GetHeroSquad(int userId, System.Action<HeroSquadResponse> callback)
    {
        return StartCoroutine(GameManager.Service.GetHeroSquad(userId, callback));
    }

    public Coroutine GetHeroSquad(System.Action<HeroSquadResponse> callback)
    {
        // Convenience overload that requests the logged-in player's own squad.
        return StartCoroutine(GameManager.Service.GetHeroSquad(Managers.Player.UserID, callback));
    }

    public Coroutine SetHeroSquad(List<int> heroIds, System.Action<GameServiceResponse> callback)
    {
        return StartCoroutine(GameManager.Service.SetHeroSquad(heroIds, callback));
    }

    public Coroutine GetChallengeHeroSquadBonuses(int level, System.Action<ChallengeHeroSquadBonusesResponse> callback)
    {
        return StartCoroutine(GameManager.Service.GetChallengeHeroSquadBonuses(level, callback));
    }

    public List<ServiceDeckCommanderData> GetCommanders()
    {
        // Falls back to the deck's commanders until OnAPIResponse has stored a squad for the
        // player.
        return Heroes == null ? Managers.Deck.GetCommanders() : Heroes;
    }

    public ServiceDeckCommanderData GetCommander(int CardID)
    {
        if (Heroes == null) return Managers.Deck.GetCommander(CardID);

        // A card missing from the cached squad is resolved through the deck manager instead.
        ServiceDeckCommanderData commander = Heroes.FirstOrDefault(x => x.CardID == CardID);

        return commander == null ? Managers.Deck.GetCommander(CardID) : commander;
    }

    public ServiceHeroTrainingData GetBoostLevels(int CardID)
    {
        // Returns null when no boost table has that HeroID.
        return HeroBoostLevels.FirstOrDefault(x => x.HeroID == CardID); ;
    }

    /// <summary>
    /// Builds the boosts active at a training level. For each non-drop boost ID it keeps the
    /// highest-level entry not above TrainingLevel, and it adds at most one drop boost: the
    /// highest-level one not above it.
    /// </summary>
    public List<ServiceHeroTrainingBoostLevelData> GetBoostsForLevel(int CardID, int TrainingLevel)
    {
        List<ServiceHeroTrainingBoostLevelData> currentBoosts = new List<ServiceHeroTrainingBoostLevelData>();

        ServiceHeroTrainingData data = GetBoostLevels(CardID);
        // An unknown hero yields an empty list rather than null.
        if (data == null) return currentBoosts;

        List<ServiceHeroTrainingBoostLevelData> trainingLevels = GetBoostLevels(CardID).BoostLevels;
        // Drop boosts are sorted highest level first, so the first one that qualifies is the best.
        // Stat boosts are sorted lowest first, so later, higher entries overwrite earlier ones in
        // the loop below.
        List<ServiceHeroTrainingBoostLevelData> dropboosts = trainingLevels.Where(x => x.BoostType == "drop").OrderByDescending(x => x.Level).ToList(); ;
        List<ServiceHeroTrainingBoostLevelData> statboosts = trainingLevels.Where(x => x.BoostType != "drop").OrderBy(x => x.Level).ToList(); ;

        //Go through the boost list for each level and replace lower level boosts with higher level boosts that are equal or less than level.
        foreach (ServiceHeroTrainingBoostLevelData skillStatBoost in statboosts)
        {
            if (skillStatBoost.Level <= TrainingLevel)
            {
                // Example: entries attack L1, L3 and L5 with TrainingLevel 4. L1 is added, L3
                // replaces it in the same slot, and L5 is skipped, leaving one attack entry at
                // level 3.
                int index = currentBoosts.FindIndex(x => x.BoostID == skillStatBoost.BoostID);

                if (index == -1)
                {
                    currentBoosts.Add(skillStatBoost);
                }
                else
                {
                    currentBoosts[index] = skillStatBoost;
                }
            }
        }

        foreach (ServiceHeroTrainingBoostLevelData skillDropBoost in dropboosts)
        {
            if (skillDropBoost.Level <= TrainingLevel)
            {
                currentBoosts.Add(skillDropBoost);
                // Only one drop boost is ever added. With drop entries at levels 6, 4 and 2 and
                // TrainingLevel 5, the loop skips 6, adds 4 and stops.
                break;
            }
        }

        return currentBoosts;
    }
    #endregion
}
