/*
 * Shows a store item's name, picture and a whole-second countdown to its end time. init stores the
 * item and computes the seconds left from the game clock. Start and Update redraw it through
 * ScreenUtil.ShowCountdown, and Update removes one second for each second of frame time gathered.
 */
using UnityEngine;
using UnityEngine.UI;
using LanviMex.Utils;

public class SaleItemView : MonoBehaviour
{
	public ServiceStoreItemData model { get; private set; }

	public TMPro.TextMeshPro ItemName;
	public TMPro.TextMeshPro TimeRemainingText;
	public Image ItemImage;

	private int timeRemaining;
	private float elapsedTime;
	private bool _touchEnabled;
	/// <summary>
	/// The setter only switches the BoxCollider and the flag when the value actually changes.
	/// </summary>
	public bool touchEnabled
	{
		get { return _touchEnabled; }
		set { if (value) OnTouchEnable(); else OnTouchDisable(); }
	}

	private void OnTouchEnable()
	{
		if (!_touchEnabled)
		{
			GetComponent<BoxCollider>().enabled = true;
			_touchEnabled = true;
		}
	}

	private void OnTouchDisable()
	{
		if (_touchEnabled)
		{
			GetComponent<BoxCollider>().enabled = false;
			_touchEnabled = false;
		}
	}

	private void Start()
	{
		elapsedTime = 0;
		showTimeRemaining();
	}

	private void Update()
	{
		if (timeRemaining > 0)
		{
			elapsedTime += Time.deltaTime;
			if (elapsedTime > 1f)
			{
				timeRemaining--;
				// Subtracting one second instead of zeroing keeps the leftover fraction, so 1.02 s
				// gathered carries 0.02 s into the next second.
				elapsedTime--;
				showTimeRemaining();
			}
		}
	}

	public void init(ServiceStoreItemData item)
	{
		model = item;
		ItemName.text = model.Name;
		ItemImage.sprite = Managers.Sprite.getSpriteByName(model.Picture);
	
		timeRemaining = (int)(item.EndTime - Managers.GameTime.seconds);
	}

	private void showTimeRemaining()
	{
		ScreenUtil.ShowCountdown(TimeRemainingText, timeRemaining, LocalizationUtil.LocalizeUI("Ended"), string.Empty, true, true);
	}

}
