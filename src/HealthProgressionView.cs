/*
 * Lists the levels, from the given level up to the card's max level, at which the card's health
 * changes, in up to four rows of the "Panel" child. The first row shows the absolute health and
 * later rows show the change from the previous row. Rows above the current level are greyed,
 * locked and labelled with their level. The view's height is then set to 20 plus 40 per row shown.
 */
using UnityEngine;
using UnityEngine.UI;
using LanviMex;
using LanviMex.Data;
using System;
using System.Collections.Generic;
using System.Linq;

public class HealthProgressionView : MonoBehaviour
{
    public void showHealthProgressionForCard(int cardID, int level)
    {
        Card actualCard = Managers.Card.GetCardByID(cardID);
        List<int> healthByLevel = new List<int>();

        // healthByLevel[i] holds the health at level (level + i). The list is empty if level is
        // above MaxLevel, and the panel is then hidden with a height of 20.
        for (int i = level; i <= actualCard.MaxLevel; i++)
        {
            CardLevelStats stat = Managers.Card.GetCardStats(cardID, i);
            healthByLevel.Add(stat.Health);
        }

        List<int> milestoneHealthValue = new List<int>();
        List<int> milestoneLevel = new List<int>();

        for (int i = 0; i < healthByLevel.Count; i++)
        {
            if (i == 0)
            {
                milestoneHealthValue.Add(healthByLevel[i]);
                milestoneLevel.Add(i + 1);
            } else if (milestoneHealthValue[milestoneHealthValue.Count - 1] != healthByLevel[i])
            {
                milestoneHealthValue.Add(healthByLevel[i]);
                milestoneLevel.Add(i + level);
            }
        }

        int maxMilestone = Mathf.Min(milestoneHealthValue.Count, 4);
        Transform healthProgression = transform.Find("Panel");
        healthProgression.gameObject.SetActive(maxMilestone > 0);

        healthProgression.Find("Health1").gameObject.SetActive(false);
        healthProgression.Find("Health2").gameObject.SetActive(false);
        healthProgression.Find("Health3").gameObject.SetActive(false);
        healthProgression.Find("Health4").gameObject.SetActive(false);

        for (int i = 1; i <= maxMilestone; i++)
        {
            Transform thisMilestone = healthProgression.Find("Health" + i);
            thisMilestone.gameObject.SetActive(true);
            string hp = string.Empty;
            if (i == 1)
            {
                hp = string.Empty + milestoneHealthValue[i - 1];
            }
            else
            {
                // For the example above the rows read "100", "+20", "+30". A drop in health keeps
                // its minus sign from the number itself.
                int difference = milestoneHealthValue[i - 1] - milestoneHealthValue[i - 2];
                if (difference > 0)
                {
                    hp = "+" + difference;
                }
                else
                {
                    hp = string.Empty + difference;
                }
            }

            // With current level 3, the milestone at level 5 is shown grey as "+20 (lvl. 5)" with
            // its lock visible.
            if (level >= milestoneLevel[i - 1])
            {
                thisMilestone.Find("Text").GetComponent<Text>().text = hp;
                thisMilestone.Find("Text").GetComponent<Text>().color = new Color(0/255f, 0/255f, 0/255f, 255/255f);
                thisMilestone.Find("Lock").gameObject.SetActive(false);
            } else
            {
                thisMilestone.Find("Text").GetComponent<Text>().text = hp + " (lvl. " + milestoneLevel[i - 1] + ")";
                thisMilestone.Find("Text").GetComponent<Text>().color = new Color(0.5f, 0.5f, 0.5f, 255/255f);
                thisMilestone.Find("Lock").gameObject.SetActive(true);
            }
        }

		transform.GetComponent<RectTransform>().sizeDelta = new Vector3(transform.GetComponent<RectTransform>().sizeDelta.x, 20 + 40 * maxMilestone);
    }
}
