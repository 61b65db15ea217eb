using System;
using DorvaDex;
using UnityEngine;
using LanviMex.Utils;

/// <summary>
/// Base for all popups. Visibility follows the GameObject's active state and touch follows its
/// layer, while the Popup manager drives the show and hide callbacks.
/// </summary>
public abstract class Popup : MonoBehaviour {
	public enum TPopAnimation
	{
	    None,
	    PopSettle,
	    Custom
	}
	
	public enum TState
	{
	    Hidden,
	    Visible,
	    Hiding,
	    Showing
	}

	public const string ENABLED_LAYER = "Popups";
	public const string DISABLED_LAYER = "Disabled Popups";
	

	public bool CanClose = true;

	protected virtual void Start()
	{
		// Applied once per instance. Left anchors move right and right anchors move left by the
		// screen offset; an offset of 40 adds 40 to left anchors and -40 to right ones. Centre
		// anchors are untouched, and inactive children are included.
		if (!cameraAnchorOffsetAdjusted && Managers.Screen.CameraAnchorOffset != 0)
		{
			foreach (var cameraAnchor in transform.GetComponentsInChildren<tk2dCameraAnchor>(true))
			{
				if (cameraAnchor.AnchorPoint == tk2dBaseSprite.Anchor.LowerLeft || cameraAnchor.AnchorPoint == tk2dBaseSprite.Anchor.MiddleLeft || cameraAnchor.AnchorPoint == tk2dBaseSprite.Anchor.UpperLeft)
				{
					cameraAnchor.AnchorOffsetPixels += new Vector2(Managers.Screen.CameraAnchorOffset, 0);
				}
				else if (cameraAnchor.AnchorPoint == tk2dBaseSprite.Anchor.LowerRight || cameraAnchor.AnchorPoint == tk2dBaseSprite.Anchor.MiddleRight || cameraAnchor.AnchorPoint == tk2dBaseSprite.Anchor.UpperRight)
				{
					cameraAnchor.AnchorOffsetPixels += new Vector2(-Managers.Screen.CameraAnchorOffset, 0);
				}
			}
			cameraAnchorOffsetAdjusted = true;
		}
	}

	public TPopAnimation PopAnimation { get; protected set; }
	public Color Background { get; set; }
	public string BackgroundPattern { get; set; }
	public string ShowSound { get; protected set; }
	public string HideSound { get; protected set; }
	public bool DontDestroyOnHide { get; set; }

	public bool Stackable;
	public TState State { get; set; }
	public bool IsVisible
	{
		get {return gameObject.activeSelf; }
	}

	public bool IsHidden
	{
		get { return !IsVisible;}
	}

	/// <summary>
	/// Touch is on only while the object sits on the Popups layer. Setting it moves the object to
	/// Popups or Disabled Popups.
	/// </summary>
	public bool IsTouchEnabled
	{
		get
		{
			return gameObject.layer == LayerMask.NameToLayer(ENABLED_LAYER);
		}
		set
		{
			ScreenUtil.SetLayer(gameObject, value ? ENABLED_LAYER : DISABLED_LAYER);
		}
	}

	private Action<Popup> _OnShow;
	private Action<Popup> _OnAfterShow;
	private Action<Popup> _OnHide;
	private Action<Popup> _OnBeforeHide;

	private bool cameraAnchorOffsetAdjusted = false;

	public event Action<Popup> OnShowEvent
	{
		add
		{
			_OnShow += value;
		}
		remove
		{
			_OnShow -= value;
		}
	}

	public event Action<Popup> OnAfterShowEvent
	{
		add
		{
			_OnAfterShow += value;
		}
		remove
		{
			_OnAfterShow -= value;
		}
	}

	public event Action<Popup> OnHideEvent
	{
		add
		{
			_OnHide += value;
		}
		remove
		{
			_OnHide -= value;
		}
	}

	public event Action<Popup> OnBeforeHideEvent
	{
		add
		{
			_OnBeforeHide += value;
		}
		remove
		{
			_OnBeforeHide -= value;
		}
	}

	/// <summary>
	/// Initializes the popup and sets its default animation, background and sounds.
	/// </summary>
	/// <returns>Initialized Popup</returns>
	public virtual Popup Init()
	{
		if (PopupManager.PerformanceTrackingOnBeginLoad != null)
		{
			PopupManager.PerformanceTrackingOnBeginLoad(gameObject.name);
		}
		
		// Init leaves the popup inactive, so IsVisible is false until the popup is shown.
		gameObject.SetActive(false);
		PopAnimation = TPopAnimation.PopSettle;
		// The default backdrop is black at 80% opacity.
		Background = new Color(0.0f, 0.0f, 0.0f, 0.8f);
		BackgroundPattern = string.Empty;
		
		ShowSound = "UI/cardbabies_popup_open";
		HideSound = "UI/cardbabies_popup_close";
		return this;
	}
	
	public virtual AbstractGoTween PopInAnimation()
	{
		return null;
	}
	
	public virtual AbstractGoTween PopOutAnimation()
	{
		return null;
	}
	
	/// <summary>
	/// Shows the popup using the Popup manager.
	/// </summary>
	public virtual void Show()
	{
		Managers.Popup.Show(this);
	}
	
	/// <summary>
	/// Shows the popup using the Popup manager or queues the popup to be shown.
	/// </summary>
	public void ShowOrQueue()
	{
		Managers.Popup.ShowOrQueue(this);
	}
	
	/// <summary>
	/// Queues the popup to be shown next and then shows the current popup.
	/// </summary>
	public void ShowNext()
	{
		Managers.Popup.ShowNext(this);
	}
	
	/// <summary>
	/// Hides the popup using the Popup Manager
	/// </summary>
	public virtual void Hide()
	{
		Managers.Popup.Hide(this);
	}
	
	/// <summary>
	/// is called after the popup is initially shown.
	/// </summary>
	public virtual void OnShow()
	{
		// State becomes Showing here and Visible only in OnAfterShow. Overrides must call the base
		// so State and subscribers stay in step.
		State = TState.Showing;
		if (_OnShow != null)
			_OnShow(this);
	}

	/// <summary>
	/// is called after transitions are complete and the popup is visible.
	/// </summary>
	public virtual void OnAfterShow()
	{
		// Touch comes on only once transitions finish and goes off in OnBeforeHide, so the popup
		// takes no taps while animating.
		IsTouchEnabled = true;
		State = TState.Visible;
		if (_OnAfterShow != null)
			_OnAfterShow(this);
	}
	
	/// <summary>
	/// is called before the popup is hidden; disables touch on the popup
	/// </summary>
	public virtual void OnBeforeHide()
	{
		IsTouchEnabled = false;
		State = TState.Hiding;
		if (_OnBeforeHide != null)
			_OnBeforeHide(this);
	}
	
	/// <summary>
	/// is called when the popup is hidden
	/// </summary>
	public virtual void OnHide()
	{
		State = TState.Hidden;
		if (_OnHide != null)
			_OnHide(this);
	}

	/// <summary>
	/// The setOn methods replace every handler, including ones added through the matching event.
	/// </summary>
	public void setOnShow(Action<Popup> callback)
	{
		_OnShow = callback;
	}

	public void setOnHide(Action<Popup> callback)
	{
		_OnHide = callback;
	}

	public void setOnAfterShow(Action<Popup> callback)
	{
		_OnAfterShow = callback;
	}

	public void setOnBeforeHide(Action<Popup> callback)
	{
		_OnBeforeHide = callback;
	}
}
