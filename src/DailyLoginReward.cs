using System.Collections;
using TMPro;
using UnityEngine;
using LanviMex.Utils;

/// <summary>
/// One day of a login bonus calendar: the day, the prize with its amount, and a check once the day
/// is claimed. A day with several prizes shows the first of item, card, pack, leader token, gems,
/// coins and salvage.
/// </summary>
public class DailyLoginReward : MonoBehaviour
{
    public TextMeshPro DayText;
    public TextMeshPro QuantityText;
    public AssetPrefab ItemIcon;
    public GameObject CardIcon;
    public GameObject PackIcon;
    public GameObject LeaderTokenIcon;
    public GameObject HardCurrencyIcon;
    public GameObject SoftCurrencyIcon;
    public GameObject SalvageIcon;
    public GameObject Checkmark;

    /// <summary>
    /// claimedDay is the day just claimed, which keeps its check hidden until
    /// ShowClaimedAnimation; 0 when none was.
    /// </summary>
    public void init(ServiceLoginBonusRewardData reward, int claimedDay)
    {
        DayText.text = LocalizationUtil.LocalizeUI("Day") + " " + reward.Day;

        ItemIcon.gameObject.SetActive(false);
        CardIcon.SetActive(false);
        PackIcon.SetActive(false);
        LeaderTokenIcon.SetActive(false);
        HardCurrencyIcon.SetActive(false);
        SoftCurrencyIcon.SetActive(false);
        SalvageIcon.SetActive(false);

        if (reward.Item != null && reward.Item.ItemID != 0)
        {
            ItemIcon.gameObject.SetActive(true);
            ServiceItemData item = Managers.Items.GetItem(reward.Item.ItemID);
            if (item != null)
            {
                ItemIcon.LoadAsset(item.AssetPrefab, "Prefabs/", "Prefabs/LoadWheel");
            }
            QuantityText.text = "x" + reward.Item.Number;
        }
        else if (reward.Cards.Count > 0)
        {
            CardIcon.SetActive(true);
            QuantityText.text = "x" + reward.Cards.Count;
        }
        else if (reward.Packs.Count > 0)
        {
            PackIcon.SetActive(true);
            QuantityText.text = "x" + reward.Packs.Count;
        }
        else if (reward.LeaderXP > 0)
        {
            LeaderTokenIcon.SetActive(true);
            QuantityText.text = "+" + reward.LeaderXP;
        }
        else if (reward.HardCurrency > 0)
        {
            HardCurrencyIcon.SetActive(true);
            QuantityText.text = "+" + reward.HardCurrency;
        }
        else if (reward.SoftCurrency > 0)
        {
            SoftCurrencyIcon.SetActive(true);
            QuantityText.text = "+" + reward.SoftCurrency;
        }
        else
        {
            SalvageIcon.SetActive(true);
            QuantityText.text = "+" + reward.SalvagePoints;
        }

        Checkmark.SetActive(reward.IsClaimed && reward.Day != claimedDay);
    }

    /// <summary>
    /// Coroutine: the check pops in over the prize.
    /// </summary>
    public IEnumerator ShowClaimedAnimation()
    {
        Checkmark.SetActive(true);
        Checkmark.transform.localScale = Vector3.zero;

        GoTweenChain pop = new GoTweenChain();
        pop.autoRemoveOnComplete = true;
        pop.append(new GoTween(Checkmark.transform, 0.2f, new GoTweenConfig().scale(1.3f).setEaseType(GoEaseType.BackOut)));
        pop.append(new GoTween(Checkmark.transform, 0.1f, new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadIn)));
        pop.play();

        yield return new WaitForSeconds(pop.duration);
    }
}
