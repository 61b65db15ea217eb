// Stand-in plumbing shared by the SDK stand-ins (no product of its own): one hidden GameObject, kept across
// scene loads, whose MonoBehaviour runs the per-frame work of the stand-ins (GoKit's tween loop) and delivers
// the callbacks that the real SDKs raise asynchronously on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

internal sealed class StandInLoop : MonoBehaviour
{
    private static StandInLoop _instance;
    private static readonly List<Action> _everyFrame = new List<Action>();
    private static List<Action> _later = new List<Action>();

    /// <summary>Runs work in every frame's Update from now on.</summary>
    internal static void EveryFrame(Action work)
    {
        Ensure();
        _everyFrame.Add(work);
    }

    /// <summary>Runs callback once, in the loop's next Update.</summary>
    internal static void Later(Action callback)
    {
        Ensure();
        _later.Add(callback);
    }

    /// <summary>Creates the hidden loop object on first use, and again if something destroyed it.</summary>
    internal static void Ensure()
    {
        if (_instance != null)
            return;
        var go = new GameObject("SDKStandInLoop");
        DontDestroyOnLoad(go);
        _instance = go.AddComponent<StandInLoop>();
    }

    private void Update()
    {
        // Callbacks queued while these run wait for the next frame.
        var due = _later;
        _later = new List<Action>();
        foreach (var work in _everyFrame.ToArray())
            Run(work);
        foreach (var callback in due)
            Run(callback);
    }

    private static void Run(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }
}
