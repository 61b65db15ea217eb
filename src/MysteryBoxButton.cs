/*
 * Runs the mystery box button. It shows a new-jackpot marker until the jackpot has been seen, and
 * counts down to the next jackpot reset, fetching fresh slot machine data when the countdown ends.
 * Refresh runs at Start and on each SLOT_MACHINE_UPDATE message and reloads the remaining seconds
 * that Update checks.
 */
using UnityEngine;
using LanviMex;
using DorvaDex;

public class MysteryBoxButton : MonoBehaviour
{
	public GameObject NewJackpotNotification;
	public bool AutoHideButton;
	private bool hasJackpotRefreshTime;
	private int nextJackpotTimeRemaining;
	private float elapsedTime;   

    // Use this for initialization
	void Awake()
	{
		Messenger.AddListener("SLOT_MACHINE_UPDATE", Refresh);
	}
	
	void OnDestroy()
	{
		Messenger.RemoveListener("SLOT_MACHINE_UPDATE", Refresh);
	}

	void Start()
	{
		// Once today's pulls reach the display count the button is hidden, and nothing here shows
		// it again.
		if(AutoHideButton && Managers.Player.ConfigData.MysteryBoxDisplayCount <= Managers.SlotMachine.SlotInfo.PullsToday) 
        {
            gameObject.SetActive(false);
        }
        
		Refresh();
    }

    void Update()
	{
		// Checks stop once the remaining time reaches 0 and resume only after Refresh finds a
		// positive value.
		if(gameObject.activeSelf && nextJackpotTimeRemaining > 0)
		{
			elapsedTime += Time.deltaTime;
			if(elapsedTime > 1f)
			{
				nextJackpotTimeRemaining = (int)(Managers.SlotMachine.SlotInfo.NextJackpotResetTime - AbstractManagers.GameTime.seconds);
				// Subtracting one second keeps the leftover fraction, so checks stay about a
				// second apart.
				elapsedTime--;
				if(hasJackpotRefreshTime && nextJackpotTimeRemaining <= 0)
                {
                    updateSlotInfo();
                }
            }
        }
    }

    void updateSlotInfo()
    {
        Managers.SlotMachine.UpdateSlotMachineData((GameServiceResponse response) =>
        {
            Refresh();
        });
    }

    void Refresh()
	{
		nextJackpotTimeRemaining = (int)(Managers.SlotMachine.SlotInfo.NextJackpotResetTime - AbstractManagers.GameTime.seconds);
		// Recorded so an update is requested only when a countdown was actually running.
		hasJackpotRefreshTime = nextJackpotTimeRemaining > 0;
		NewJackpotNotification.SetActive(!Managers.SlotMachine.HasSeenJackpot());
	}
}
