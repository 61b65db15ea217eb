/*
 * Maps one day's login reward, accepting several server shapes for packs, cards and hero
 * experience, and ToRewardData flattens it into a ServiceRewardData. Map rebuilds Packs, Cards,
 * LeaderTokenID and LeaderXP on each call, so mapping again does not pile up entries.
 */
using DorvaDex.Data;
using System;
using System.Collections.Generic;

public class ServiceLoginBonusRewardData : ServiceData
{
    public int Day { get; set; }
    public int SoftCurrency { get; set; }
    public int HardCurrency { get; set; }
    public List<ServiceRewardUnitData> Cards { get; set; }
    public List<ServiceRewardPackData> Packs;
    public ServiceUserItemData Item;
    public int SalvagePoints { get; set; }
    public int LeaderTokenID { get; set; }
    public int LeaderXP { get; set; }
    public bool IsClaimed { get; set; }

    public ServiceLoginBonusRewardData() { }

    public ServiceLoginBonusRewardData(JSONObject json)
    {
        Map(json);
    }

    public override void Map(JSONObject json)
    {
        base.Map(json);

        Day = json.ToJSONInt("day");

        Packs = new List<ServiceRewardPackData>();

        if (json.HasField("give_many_packs"))
        {
            json.DeserializeField<List<ServiceRewardPackData>>("give_many_packs", ref Packs);
        }

        // give_pack wins over pack; either one is appended after any give_many_packs entries, with
        // quantity 1 and order 999 as fallbacks.
        if (json.HasField("give_pack"))
        {
            ServiceRewardPackData pack = new ServiceRewardPackData(
                    json["give_pack"].ToJSONInt("id"),
                    json["give_pack"].ToJSONInt("quantity", 1),
                    json["give_pack"].ToJSONInt("order", 999),
                    false
                );

            Packs.Add(pack);
        }
        else if (json.HasField("pack"))
        {
            ServiceRewardPackData pack = new ServiceRewardPackData(json.ToJSONInt("pack"), 1, 999, false);

            Packs.Add(pack);
        }

        Cards = new List<ServiceRewardUnitData>();
        if (json.HasField("card"))
        {
            // The field's raw text decides the shape: a leading [ means a list of cards, anything
            // else is one card wrapped in the list.
            if (json.GetField("card").StringValue.StartsWith("["))
            {
                Cards = json.ToJSONList<ServiceRewardUnitData>("card");
            }
            else
            {
                Cards.Add(new ServiceRewardUnitData(json.GetField("card")));
            }
        }

        json.DeserializeField<ServiceUserItemData>("item", ref Item);

        // Reset so that a reward with no hero_xp yields no leader token.
        LeaderTokenID = 0;
        LeaderXP = 0;

        if (json.HasField("hero_xp"))
        {
            ServiceRewardUnitData heroXp = new ServiceRewardUnitData(json.GetField("hero_xp"));

            // A random token is recorded as -1; since ToRewardData only skips 0, it still produces
            // a leader token with ID -1.
            LeaderTokenID = heroXp.IsRandom ? -1 : heroXp.ID;
            LeaderXP = heroXp.Number;
        }

        HardCurrency = json.ToJSONInt("give_hc");
        SalvagePoints = json.ToJSONInt("give_sp");
        SoftCurrency = json.ToJSONInt("give_gold");
    }

    public ServiceRewardData ToRewardData()
    {
        ServiceRewardData data = new ServiceRewardData();

        data.SoftCurrency = SoftCurrency;
        data.HardCurrency = HardCurrency;
        data.Cards = Cards;
        // Only the first pack's ItemID is passed on; 0 means no pack.
        data.Pack = Packs.Count > 0 ? Packs[0].ItemID : 0;
        // Items always holds exactly one entry, Item as it stands.
        data.Items = new List<ServiceUserItemData>(){ Item };
        data.SalvagePoints = SalvagePoints;

        if (LeaderTokenID != 0)
        {
            ServiceRewardUnitData leaderXP = new ServiceRewardUnitData();

            leaderXP.ID = LeaderTokenID;
            leaderXP.Number = LeaderXP;

            data.LeaderTokens.Add(leaderXP);
        }

        return data;
    }
}
