using UnityEngine;

/// <summary>
/// KeyboardUtil's callbacks: where the on-screen keyboard sits, the text and cursor while typing,
/// and the text once the player is done.
/// </summary>
public delegate void CallbackKeyboardPosition(Rect area);
public delegate void CallbackUpdateKeyboard(string text, string cursor);
public delegate void CallbackCompleteKeyboard(string text);
