using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// The contents of a card pool: every card and item it can give, each with how many the player
/// has collected out of how many the pool holds. Tapping a card asks for its info with
/// SHOW_CARD_INFO.
/// </summary>
public class CardpoolItemList : MonoBehaviour
{
    public tk2dUIScrollableArea Scroller;
    public tk2dUILayoutContainerSizer Container;
    public GameObject CardPrefab;
    public GameObject ItemPrefab;

    /// <summary>
    /// collected and available are keyed by the pool entry's ID. Each entry's prefab has a "Count"
    /// text, which reads like "2/5".
    /// </summary>
    public void SetItems(List<ServiceBoxPoolData> pool, Dictionary<int, int> collected, Dictionary<int, int> available)
    {
        Container.Clear();
        foreach (ServiceBoxPoolData entry in pool)
        {
            GameObject go;
            if (entry.IsItem)
            {
                go = Instantiate(ItemPrefab);
                go.GetComponentInChildren<ItemView>().initialize(Managers.Items.GetItem(entry.ID));
            }
            else
            {
                go = Instantiate(CardPrefab);
                CardViewFull card = go.GetComponentInChildren<CardViewFull>();
                card.initialize(new ServiceCardData(entry.ID, entry.Level), CardView.CardStatus.offScreen);
                card.GetComponent<tk2dUIItem>().OnClick += () => Messenger<CardViewFull>.Broadcast("SHOW_CARD_INFO", card);
            }

            go.transform.Find("Count").GetComponent<TextMeshPro>().text = collected[entry.ID] + "/" + available[entry.ID];
            go.transform.SetParent(Container.transform, false);
            Container.AddLayout(go.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
        }

        // The list scrolls sideways and starts at its left end.
        Scroller.ContentLength = Container.GetInnerSize().x;
        Vector3 p = Scroller.contentContainer.transform.localPosition;
        p.x = 0f;
        Scroller.contentContainer.transform.localPosition = p;
    }
}
