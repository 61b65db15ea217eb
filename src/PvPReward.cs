/*
 * Keeps a commander unlock entry and shows the card it names, looked up by ID.
 */
using UnityEngine;

public class PvPReward : MonoBehaviour 
{
	public LeaderCard			Leader;

	public ServiceCommanderUnlockData model { get; private set; }

	public void initialize (ServiceCommanderUnlockData data) 
	{
		model = data;

		Leader.Init(Managers.Card.GetCardByID(model.CardID));
	}
}
