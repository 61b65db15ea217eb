// Stand-in for GoKit's GoTweenChain and GoTweenFlow (prime31 GoKit, global namespace): a chain plays its items one
// after another, a flow plays each item from its insert time. A new chain or flow registers itself with Go and
// runs (the game waits on chains it never plays, e.g. CombatAnimator's hit chains); play() on it is harmless;
// destroying it destroys its items. Items follow the collection's time (their
// own timeScale is not used).
using System;
using System.Collections.Generic;

public abstract class AbstractGoTweenCollection : AbstractGoTween
{
    private readonly List<KeyValuePair<float, AbstractGoTween>> _items = new List<KeyValuePair<float, AbstractGoTween>>();

    protected AbstractGoTweenCollection()
    {
        state = GoTweenState.Running;
        Go.addTween(this);
    }

    protected void add(float startTime, AbstractGoTween tween)
    {
        // An item is driven by this collection, not by Go.
        Go.removeTween(tween);
        _items.Add(new KeyValuePair<float, AbstractGoTween>(startTime, tween));
        duration = totalDuration = Math.Max(duration, startTime + tween.totalDuration);
    }

    protected void addDelay(float delay)
    {
        duration = totalDuration = duration + delay;
    }

    internal override void apply(float time)
    {
        foreach (var item in _items)
        {
            var tween = item.Value;
            if (time >= item.Key && tween.state != GoTweenState.Complete && tween.state != GoTweenState.Destroyed)
                tween.update(time - item.Key - tween.elapsed);
        }
    }

    public override void destroy()
    {
        base.destroy();
        foreach (var item in _items)
            item.Value.destroy();
    }

    internal void tweensWithTarget(object target, List<GoTween> list)
    {
        foreach (var item in _items)
        {
            if (item.Value is GoTween tween && tween.target == target)
                list.Add(tween);
            else if (item.Value is AbstractGoTweenCollection collection)
                collection.tweensWithTarget(target, list);
        }
    }
}

public class GoTweenChain : AbstractGoTweenCollection
{
    /// <summary>Plays tween after everything appended so far.</summary>
    public GoTweenChain append(AbstractGoTween tween)
    {
        add(duration, tween);
        return this;
    }

    public GoTweenChain appendDelay(float delay)
    {
        addDelay(delay);
        return this;
    }
}

public class GoTweenFlow : AbstractGoTweenCollection
{
    /// <summary>Plays tween from startTime seconds into the flow.</summary>
    public GoTweenFlow insert(float startTime, AbstractGoTween tween)
    {
        add(startTime, tween);
        return this;
    }
}
