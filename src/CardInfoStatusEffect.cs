/*
 * Forwards a tap to the callback set by SetOnTap; a tap before any callback is set does nothing.
 */
using System;
using UnityEngine;

public class CardInfoStatusEffect : MonoBehaviour
{
	private Action _OnTap;
	
	public void SetOnTap(Action onTap)
	{
		this._OnTap = onTap;
	}
	
	public void OnTap()
	{
		if (_OnTap != null)
		{
			_OnTap();
		}
	}
}
