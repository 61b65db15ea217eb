// Stand-in for GoKit's Go (prime31 GoKit, global namespace): the tween registry. Running tweens advance every frame
// by Time.deltaTime * their timeScale, driven by the shared hidden loop object (StandInLoop) made on first use.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Go
{
    private static readonly List<AbstractGoTween> _tweens = new List<AbstractGoTween>();
    private static bool _driven;

    /// <summary>Makes a tween of target's properties, adds it and returns it; it runs from the next frame.</summary>
    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        var tween = new GoTween(target, duration, config);
        addTween(tween);
        return tween;
    }

    public static void addTween(AbstractGoTween tween)
    {
        if (!_driven)
        {
            _driven = true;
            StandInLoop.EveryFrame(update);
        }
        StandInLoop.Ensure();
        if (!_tweens.Contains(tween))
            _tweens.Add(tween);
    }

    internal static void removeTween(AbstractGoTween tween)
    {
        _tweens.Remove(tween);
    }

    /// <summary>The registered tweens with this id, or null when there are none.</summary>
    public static List<AbstractGoTween> tweensWithId(int id)
    {
        List<AbstractGoTween> list = null;
        foreach (var tween in _tweens)
        {
            if (tween.id == id)
                (list ??= new List<AbstractGoTween>()).Add(tween);
        }
        return list;
    }

    public static List<GoTween> tweensWithTarget(object target)
    {
        return tweensWithTarget(target, false);
    }

    private static List<GoTween> tweensWithTarget(object target, bool traverseCollections)
    {
        var list = new List<GoTween>();
        foreach (var item in _tweens)
        {
            if (item is GoTween tween && tween.target == target)
                list.Add(tween);
            else if (traverseCollections && item is AbstractGoTweenCollection collection)
                collection.tweensWithTarget(target, list);
        }
        return list;
    }

    /// <summary>Destroys every tween of target, also those inside chains and flows.</summary>
    public static void killAllTweensWithTarget(object target)
    {
        foreach (var tween in tweensWithTarget(target, true))
        {
            tween.destroy();
            _tweens.Remove(tween);
        }
    }

    public static void killAllTweens()
    {
        foreach (var tween in _tweens.ToArray())
            tween.destroy();
        _tweens.Clear();
    }

    private static void update()
    {
        float deltaTime = Time.deltaTime;
        foreach (var tween in _tweens.ToArray())
        {
            if (tween.state == GoTweenState.Destroyed)
            {
                _tweens.Remove(tween);
                continue;
            }
            if (tween.state != GoTweenState.Running)
                continue;
            try
            {
                if (tween.update(deltaTime * tween.timeScale) && tween.autoRemoveOnComplete)
                {
                    _tweens.Remove(tween);
                    tween.destroy();
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }
    }
}
