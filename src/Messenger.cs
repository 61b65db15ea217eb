/*
 * Named-event broadcasting for callbacks that take zero to three arguments. All four classes take
 * their table from MessengerInternal.eventTable, which maps an event name to one combined
 * delegate; that delegate's type fixes how many arguments, and of which types, the event carries.
 * Adding and removing listeners combine or subtract delegates under the name, with
 * MessengerInternal hooks run around each change. Broadcasting calls a hook, then invokes the
 * stored delegate if the name is present, and throws a MessengerInternal exception when the stored
 * delegate has another signature.
 */
using System;
using System.Collections.Generic;


public static class Messenger {
    public static void AddListener(string eventType, Callback handler) {
        MessengerInternal.OnListenerAdding(eventType, handler);
        // Reading the indexer throws KeyNotFoundException for a name with no entry, so this line
        // relies on an entry existing after OnListenerAdding. Casting a stored delegate of another
        // type throws InvalidCastException. Combining with a null entry yields handler itself, and
        // adding A then B makes one broadcast call A, then B.
        eventTable[eventType] = (Callback)eventTable[eventType] + handler;
    }

    public static void RemoveListener(string eventType, Callback handler) {
        if (eventTable.ContainsKey(eventType)) {
            MessengerInternal.OnListenerRemoving(eventType, handler);
            // Subtraction drops the last occurrence of handler from the invocation list; removing
            // the only listener leaves null stored under the name.
            eventTable[eventType] = (Callback)eventTable[eventType] - handler;
            MessengerInternal.OnListenerRemoved(eventType);
        }
    }

    public static void Broadcast(string eventType) {
        // Forwards with MessengerInternal.DEFAULT_MODE; mode only goes to OnBroadcasting and does
        // not change how listeners are called here.
        Broadcast(eventType, MessengerInternal.DEFAULT_MODE);
    }

    public static void Broadcast(string eventType, MessengerMode mode) {
        MessengerInternal.OnBroadcasting(eventType, mode);
        Delegate d;
        // A name with no entry is silently ignored. A present entry that is null, or of another
        // delegate type such as one added through Messenger<int>, takes the throw branch.
        if (eventTable.TryGetValue(eventType, out d)) {
            Callback callback = d as Callback;
            if (callback != null) {
                callback();
            } else {
                throw MessengerInternal.CreateBroadcastSignatureException(eventType);
            }
        }
    }

    private static Dictionary<string, Delegate> eventTable = MessengerInternal.eventTable;
}


public static class Messenger<T> {
    public static void AddListener(string eventType, _MessengerCallbacks.Callback<T> handler) {
        MessengerInternal.OnListenerAdding(eventType, handler);
        // Same contract as the argument-less AddListener: the cast throws if the name already
        // holds a delegate with a different arity or argument type.
        eventTable[eventType] = (_MessengerCallbacks.Callback<T>)eventTable[eventType] + handler;
    }

    public static void RemoveListener(string eventType, _MessengerCallbacks.Callback<T> handler) {
        if (eventTable.ContainsKey(eventType)) {
            MessengerInternal.OnListenerRemoving(eventType, handler);
            eventTable[eventType] = (_MessengerCallbacks.Callback<T>)eventTable[eventType] - handler;
            MessengerInternal.OnListenerRemoved(eventType);
        }
    }

    public static void Broadcast(string eventType, T arg1) {
        Broadcast(eventType, arg1, MessengerInternal.DEFAULT_MODE);
    }

    public static void Broadcast(string eventType, T arg1, MessengerMode mode) {
        MessengerInternal.OnBroadcasting(eventType, mode);
        Delegate d;
        // Listeners receive arg1 in the order they were added, and an exception thrown by one
        // stops the rest.
        if (eventTable.TryGetValue(eventType, out d)) {
            _MessengerCallbacks.Callback<T> callback = d as _MessengerCallbacks.Callback<T>;
            if (callback != null) {
                callback(arg1);
            } else {
                throw MessengerInternal.CreateBroadcastSignatureException(eventType);
            }
        }
    }

    private static Dictionary<string, Delegate> eventTable = MessengerInternal.eventTable;
}


public static class Messenger<T, U> {
    public static void AddListener(string eventType, _MessengerCallbacks.Callback<T, U> handler) {
        MessengerInternal.OnListenerAdding(eventType, handler);
        eventTable[eventType] = (_MessengerCallbacks.Callback<T, U>)eventTable[eventType] + handler;
    }

    public static void RemoveListener(string eventType, _MessengerCallbacks.Callback<T, U> handler) {
        if (eventTable.ContainsKey(eventType)) {
            MessengerInternal.OnListenerRemoving(eventType, handler);
            eventTable[eventType] = (_MessengerCallbacks.Callback<T, U>)eventTable[eventType] - handler;
            MessengerInternal.OnListenerRemoved(eventType);
        }
    }

    public static void Broadcast(string eventType, T arg1, U arg2) {
        Broadcast(eventType, arg1, arg2, MessengerInternal.DEFAULT_MODE);
    }

    public static void Broadcast(string eventType, T arg1, U arg2, MessengerMode mode) {
        MessengerInternal.OnBroadcasting(eventType, mode);
        Delegate d;
        if (eventTable.TryGetValue(eventType, out d)) {
            _MessengerCallbacks.Callback<T, U> callback = d as _MessengerCallbacks.Callback<T, U>;
            if (callback != null) {
                callback(arg1, arg2);
            } else {
                throw MessengerInternal.CreateBroadcastSignatureException(eventType);
            }
        }
    }

    private static Dictionary<string, Delegate> eventTable = MessengerInternal.eventTable;
}

/// <summary>
/// Three-argument variant with the same flow; the delegate type Callback&lt;T, U, V&gt; is what the
/// signature check compares.
/// </summary>
public static class Messenger<T, U, V> {
    public static void AddListener(string eventType, _MessengerCallbacks.Callback<T, U, V> handler) {
        MessengerInternal.OnListenerAdding(eventType, handler);
        eventTable[eventType] = (_MessengerCallbacks.Callback<T, U, V>)eventTable[eventType] + handler;
    }

    public static void RemoveListener(string eventType, _MessengerCallbacks.Callback<T, U, V> handler) {
        if (eventTable.ContainsKey(eventType)) {
            MessengerInternal.OnListenerRemoving(eventType, handler);
            eventTable[eventType] = (_MessengerCallbacks.Callback<T, U, V>)eventTable[eventType] - handler;
            MessengerInternal.OnListenerRemoved(eventType);
        }
    }

    public static void Broadcast(string eventType, T arg1, U arg2, V arg3) {
        Broadcast(eventType, arg1, arg2, arg3, MessengerInternal.DEFAULT_MODE);
    }

    public static void Broadcast(string eventType, T arg1, U arg2, V arg3, MessengerMode mode) {
        MessengerInternal.OnBroadcasting(eventType, mode);
        Delegate d;
        if (eventTable.TryGetValue(eventType, out d)) {
            _MessengerCallbacks.Callback<T, U, V> callback = d as _MessengerCallbacks.Callback<T, U, V>;
            if (callback != null) {
                callback(arg1, arg2, arg3);
            } else {
                throw MessengerInternal.CreateBroadcastSignatureException(eventType);
            }
        }
    }

    private static Dictionary<string, Delegate> eventTable = MessengerInternal.eventTable;
}
