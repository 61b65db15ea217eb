/*
 * Shows the player's energy as a progress bar with a recharge countdown. Each frame, Update
 * rewrites the countdown only when the seconds left change, and calls updateDisplay when the bar's
 * value or max no longer matches the player's, unless an animation is already running.
 * updateDisplay sets the max, then snaps the value on its first call and animates it on later
 * calls. A combat-start message also triggers updateDisplay.
 */
using TMPro;
using UnityEngine;

public class PvEBar : tk2dUIProgressBar 
{
	public TextMeshPro      TimeText;
	public GameObject       TimeFrame;

	private System.Action _OnTap;

	private bool isAnimating;

	/// <summary>
	/// Starts at -1 so that the first Update seeing any other time left writes the text.
	/// </summary>
	private int rechargeTime = -1;
	private bool firstUpdate = true;

	void Awake()
	{
		Messenger<ServiceCombatData>.AddListener("COMBAT_STARTED", updateDisplay);
	}

	void OnDestroy()
	{
		Messenger<ServiceCombatData>.RemoveListener("COMBAT_STARTED", updateDisplay);
	}

	void Start () 
	{
		updateDisplay();	
	}
	
	void Update ()
	{
		if(Managers.Player == null)
			return;

		if(rechargeTime != Managers.Player.EnergyRechargeTimeLeft)
		{
			rechargeTime = Managers.Player.EnergyRechargeTimeLeft;
			if (rechargeTime > 0)
			{
				// Above one hour the hours are shown: 3725 gives "1:02:05", while 125 takes the
				// other branch and gives "2:05".
				if (rechargeTime > 3600)
				{
					TimeText.text = string.Format("{0:D}:{1:D2}:{2:D2}", (rechargeTime % (3600 * 60)) / 3600, (rechargeTime % 3600) / 60, rechargeTime % 60);	
				}
				else
				{
					TimeText.text = string.Format("{0:D}:{1:D2}", (rechargeTime % 3600) / 60, rechargeTime % 60);			
				}
			}
			else
			{
				TimeText.text = string.Empty;
				TimeFrame.SetActive(false);
			}
		}

		// While the tween runs, Value still differs from Energy, so without this flag a new
		// animation would start every frame.
		if(!isAnimating)
		{
			if(MaxValue != Managers.Player.MaxEnergy || Value != Managers.Player.Energy)
				updateDisplay();
		}
	}

	public void OnTap()
	{
		if(Managers.Player.Energy < Managers.Player.MaxEnergy)
		{
			Managers.Popup.Load<RechargePopup>().Init( false )
				.Show();
		}
		else if(_OnTap != null)
		{
			_OnTap();
		}
	}

	void updateDisplay(ServiceCombatData combatData = null)
	{
		MaxValue = Managers.Player.MaxEnergy;

		// On the first call the bar opens at the current energy instead of animating toward it.
		if (firstUpdate)
		{
			Value = Managers.Player.Energy;
			firstUpdate = false;
		}
		else
		{
			StartCoroutine(AnimateUpdate());
		}
	}

	System.Collections.IEnumerator AnimateUpdate()
	{
		isAnimating = true;

		yield return StartCoroutine(ValueTo(Managers.Player.Energy, 1f, 0.1f));

		isAnimating = false;
	}
}
