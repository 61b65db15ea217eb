using System;
using System.Collections.Generic;

/// <summary>
/// REQUIRE_LISTENER makes a broadcast that nobody listens to throw; DONT_REQUIRE_LISTENER lets it
/// pass silently.
/// </summary>
public enum MessengerMode
{
	DONT_REQUIRE_LISTENER,
	REQUIRE_LISTENER,
}

/// <summary>
/// The table and checks shared by every Messenger class. An event name holds one delegate of one
/// signature; the entry is created by the first listener and removed with the last.
/// </summary>
public static class MessengerInternal
{
	public static readonly Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();

	/// <summary>
	/// Many events are broadcast before, or without, anyone listening, so that is not an error.
	/// </summary>
	public static readonly MessengerMode DEFAULT_MODE = MessengerMode.DONT_REQUIRE_LISTENER;

	public static void OnListenerAdding(string eventType, Delegate listenerBeingAdded)
	{
		if (!eventTable.ContainsKey(eventType))
		{
			eventTable.Add(eventType, null);
		}

		Delegate d = eventTable[eventType];
		if (d != null && d.GetType() != listenerBeingAdded.GetType())
		{
			throw new ListenerException(string.Format("Attempting to add listener with inconsistent signature for event type {0}. Current listeners have type {1} and listener being added has type {2}",
				eventType, d.GetType().Name, listenerBeingAdded.GetType().Name));
		}
	}

	public static void OnListenerRemoving(string eventType, Delegate listenerBeingRemoved)
	{
		Delegate d;
		if (eventTable.TryGetValue(eventType, out d) && d != null && d.GetType() != listenerBeingRemoved.GetType())
		{
			throw new ListenerException(string.Format("Attempting to remove listener with inconsistent signature for event type {0}. Current listeners have type {1} and listener being removed has type {2}",
				eventType, d.GetType().Name, listenerBeingRemoved.GetType().Name));
		}
	}

	public static void OnListenerRemoved(string eventType)
	{
		Delegate d;
		if (eventTable.TryGetValue(eventType, out d) && d == null)
		{
			eventTable.Remove(eventType);
		}
	}

	public static void OnBroadcasting(string eventType, MessengerMode mode)
	{
		if (mode == MessengerMode.REQUIRE_LISTENER && !eventTable.ContainsKey(eventType))
		{
			throw new BroadcastException(string.Format("Broadcasting message {0} but no listener found.", eventType));
		}
	}

	public static BroadcastException CreateBroadcastSignatureException(string eventType)
	{
		return new BroadcastException(string.Format("Broadcasting message {0} but listeners have a different signature than the broadcaster.", eventType));
	}

	public class BroadcastException : Exception
	{
		public BroadcastException(string msg) : base(msg)
		{
		}
	}

	/// <summary>
	/// A listener whose signature differs from the event's; the same fault as the failed delegate
	/// cast it prevents.
	/// </summary>
	public class ListenerException : InvalidCastException
	{
		public ListenerException(string msg) : base(msg)
		{
		}
	}
}
