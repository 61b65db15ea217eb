/*
 * Shows the player's stamina as a progress bar with a recharge countdown, and hides the countdown
 * frame once no time is left. Update polls the player each frame and calls updateDisplay when the
 * bar's value or max differs from the player's and no animation is running. updateDisplay sets the
 * max, then snaps the value on its first call and animates it afterwards. A combat-start message
 * also refreshes the bar. Taps open the recharge popup or run a callback set through SetOnTap.
 */
using TMPro;
using UnityEngine;

public class PvPBar : tk2dUIProgressBar 
{
	public TextMeshPro      TimeText;
	public GameObject       TimeFrame;

	private System.Action _OnTap;

	private bool isAnimating;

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

		if(rechargeTime != Managers.Player.StaminaRechargeTimeLeft)
		{
			rechargeTime = Managers.Player.StaminaRechargeTimeLeft;
			if (rechargeTime > 0)
			{
				// 7384 seconds gives "2:03:04"; a time of one hour or less drops the hours, so 184
				// gives "3:04".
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

		// Keeps a running ValueTo tween from being restarted every frame while Value catches up
		// with Stamina.
		if(!isAnimating)
		{
			if(MaxValue != Managers.Player.MaxStamina || Value != Managers.Player.Stamina)
				updateDisplay();
		}
	}

	public void SetOnTap( System.Action onTap )
	{
		_OnTap = onTap;
	}

	public void OnTap()
	{
		// A tap opens the recharge popup while stamina is below max; only a full bar passes the
		// tap to the callback, if one is set.
		if(Managers.Player.Stamina < Managers.Player.MaxStamina)
		{
			Managers.Popup.Load<RechargePopup>().Init( true )
				.Show();
		}
		else if(_OnTap != null)
		{
			_OnTap();
		}
	}

	void updateDisplay(ServiceCombatData combatData = null)
	{
		MaxValue = Managers.Player.MaxStamina;

		// The first call places the bar at the current stamina without animating.
		if (firstUpdate)
		{
			Value = Managers.Player.Stamina;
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
		yield return StartCoroutine(ValueTo(Managers.Player.Stamina, 1f, 0.1f));
		isAnimating = false;
	}
}
