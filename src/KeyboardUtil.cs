/*
 * Wraps one touch screen keyboard session. openKeyboard cancels any open session, stores the
 * callbacks and opens the keyboard, and Update must then be called each frame to drive it. While
 * the keyboard is active, Update trims the text to the character limit and passes it, together
 * with a blinking cursor string, to the update callback. Once the keyboard is done, Update routes
 * to complete or cancel, and each of these clears the keyboard.
 */
using UnityEngine;

public class KeyboardUtil
{
	public const string CURSOR_INDICATOR = "|";
	float _lastCursor;
	/// <summary>
	/// Seconds between cursor toggles, so the cursor alternates between "|" and empty about once
	/// per second.
	/// </summary>
	float CursorRate = 1.0f;
	string _cursorText;
	int _maxChars;

	TouchScreenKeyboard _keyboard;

	CallbackKeyboardPosition positionCallback;
	CallbackUpdateKeyboard updateCallback;
	CallbackCompleteKeyboard completeCallback;
	Callback cancelCallback;

	public void openKeyboard(
		string text, 
		CallbackUpdateKeyboard updateCallback, 
		CallbackCompleteKeyboard completeCallback, 
		CallbackKeyboardPosition positionCallback, 
		Callback cancelCallback,
		int maxChars = 0)
	{
		// The cancel fires the previous session's cancel and position callbacks before the new
		// callbacks replace them.
		cancelKeyboard();

		this.updateCallback = updateCallback;
		this.completeCallback = completeCallback;
		this.positionCallback = positionCallback;
		this.cancelCallback = cancelCallback;

		_maxChars = maxChars;

		_keyboard = TouchScreenKeyboard.Open(text);
		positionCallback(TouchScreenKeyboard.area);
	}

	public void cancelKeyboard()
	{
		if (_keyboard != null)
		{
			if (cancelCallback != null) cancelCallback();
			_keyboard = null;

			// positionCallback is called without a null check here and in openKeyboard, so it must
			// not be null.
			positionCallback(new Rect());
		}
	}

	public void completeKeyboard()
	{
		if (_keyboard != null)
		{
			if (completeCallback != null) completeCallback(_keyboard.text);
			_keyboard = null;
		}
	}

	public void Update()
	{
		if (_keyboard != null)
		{
			if (_lastCursor + CursorRate < Time.time)
			{
				_lastCursor = Time.time;

				_cursorText = (_cursorText == string.Empty) ? CURSOR_INDICATOR : string.Empty;
			}

			if (_keyboard.active)
			{
				// A limit of 0 means unlimited. For example, a limit of 10 cuts a 12-character
				// entry to its first 10 characters.
				if (_maxChars != 0 && (_keyboard.text.Length > _maxChars))
				{
					_keyboard.text = _keyboard.text.Substring(0, _maxChars);
				}

				if (updateCallback != null)
				{
					updateCallback(_keyboard.text, _cursorText);
				}
			}
			else if (_keyboard.done)
			{
				if (_keyboard.wasCanceled)
				{
					cancelKeyboard();
				}
				else
				{
					completeKeyboard();
				}
			}
		}
	}
}
