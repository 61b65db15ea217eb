using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Routes finger gestures made on a GameObject to the handlers set for it: a tap (finger
/// position), a drag (begin with start and finger position, move with position and delta, end
/// with position) and a swipe (start, direction, velocity). Setting null removes a handler.
/// </summary>
public static class FingerGesturesHelper
{
	private class Handlers
	{
		public Action<Vector2> Tap;
		public Action<Vector2, Vector2> DragBegin;
		public Action<Vector2, Vector2> DragMove;
		public Action<Vector2> DragEnd;
		public Action<Vector2, FingerGestures.SwipeDirection, float> Swipe;
	}

	private static readonly Dictionary<GameObject, Handlers> _handlers = new Dictionary<GameObject, Handlers>();

	public static void OnObjectTap(GameObject obj, Action<Vector2> onTap)
	{
		Get(obj).Tap = onTap;
		Tidy(obj);
	}

	public static void OnObjectDrag(GameObject obj, Action<Vector2, Vector2> onBegin, Action<Vector2, Vector2> onMove, Action<Vector2> onEnd)
	{
		Handlers handlers = Get(obj);
		handlers.DragBegin = onBegin;
		handlers.DragMove = onMove;
		handlers.DragEnd = onEnd;
		Tidy(obj);
	}

	public static void OnObjectSwipe(GameObject obj, Action<Vector2, FingerGestures.SwipeDirection, float> onSwipe)
	{
		Get(obj).Swipe = onSwipe;
		Tidy(obj);
	}

	private static Handlers Get(GameObject obj)
	{
		Handlers handlers;
		if (!_handlers.TryGetValue(obj, out handlers))
		{
			handlers = new Handlers();
			_handlers.Add(obj, handlers);
		}
		return handlers;
	}

	/// <summary>
	/// An object with no handler left is forgotten.
	/// </summary>
	private static void Tidy(GameObject obj)
	{
		Handlers handlers = _handlers[obj];
		if (handlers.Tap == null && handlers.DragBegin == null && handlers.DragMove == null && handlers.DragEnd == null && handlers.Swipe == null)
			_handlers.Remove(obj);
	}
}
