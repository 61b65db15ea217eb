using System.Collections.Generic;
using UnityEngine;
using LanviMex.Data;
using LanviMex.Utils;

/// <summary>
/// Tutorial step: pick the first leader, one per starter pack offered at start-up. The server
/// gives the chosen pack's leader, cards and deck; the tutorial then hears "leaderSelected".
/// </summary>
public class LeaderSelectView : MonoBehaviour
{
    public Transform LeadersContainer;
    public float LeaderSpacing = 2.2f;

    private List<ServiceStarterPackData> _packs = new List<ServiceStarterPackData>();
    private bool _choosing;

    public void Show()
    {
        transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        gameObject.SetActive(true);

        // A pack whose leader is unknown is left out.
        List<Card> leaders = new List<Card>();
        foreach (ServiceStarterPackData pack in Managers.Initialization.LastResponse.StarterPacks)
        {
            int cardID;
            if (int.TryParse(pack.CommanderId, out cardID) && Managers.Card.GetCardByID(cardID) != null)
            {
                _packs.Add(pack);
                leaders.Add(Managers.Card.GetCardByID(cardID));
            }
        }

        // The leaders are centred: three of them sit at -2.2, 0 and 2.2.
        float x = -LeaderSpacing * (leaders.Count - 1) * 0.5f;
        for (int i = 0; i < leaders.Count; i++)
        {
            // Copy for the closure, so each leader reports its own index.
            int j = i;
            LeaderCard leader = LeaderCard.Instantiate(leaders[i]);
            leader.transform.SetParent(LeadersContainer, false);
            leader.transform.localPosition = new Vector3(x + LeaderSpacing * i, 0f, 0f);
            leader.SetOnClick(() => OnSelect(j));
        }

        ScreenUtil.SetSortingLayer(gameObject, "TutorialMessage", true);

        GoTweenChain popInAnim = new GoTweenChain();
        popInAnim.autoRemoveOnComplete = true;
        popInAnim.append(new GoTween(transform, 0.1f, new GoTweenConfig().scale(new Vector3(1.1f, 1.1f, 1.1f)).setEaseType(GoEaseType.QuadIn)));
        popInAnim.append(new GoTween(transform, 0.075f, new GoTweenConfig().scale(Vector3.one).setEaseType(GoEaseType.QuadOut)));
        popInAnim.play();
    }

    /// <summary>
    /// Only one choice is sent; after a failed reply the player may choose again.
    /// </summary>
    private void OnSelect(int index)
    {
        if (_choosing)
        {
            return;
        }
        _choosing = true;

        Managers.Player.SetTutorialStarterPack(_packs[index].PackID, delegate(SetTutorialPackResponse response) {
            if (response.Response.Result)
            {
                Close();
            }
            else
            {
                _choosing = false;
                Managers.Popup.Message(response.Response.ResultMessage);
            }
        });
    }

    private void Close()
    {
        GoTweenChain popOutAnim = new GoTweenChain();
        popOutAnim.autoRemoveOnComplete = true;
        popOutAnim.setOnCompleteHandler(delegate(AbstractGoTween a)
        {
            // The tutorial moves on only after the pop-out finishes.
            Managers.Tutorial.EventTriggered("leaderSelected");
            Destroy(gameObject);
        });
        popOutAnim.append(new GoTween(transform, 0.075f, new GoTweenConfig().scale(new Vector3(1.1f, 1.1f, 1.1f)).setEaseType(GoEaseType.QuadOut)));
        popOutAnim.append(new GoTween(transform, 0.1f, new GoTweenConfig().scale(new Vector3(0.5f, 0.5f, 0.5f)).setEaseType(GoEaseType.QuadIn)));
        popOutAnim.play();
    }
}
