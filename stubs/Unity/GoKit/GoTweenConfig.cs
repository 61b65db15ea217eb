// Stand-in for GoKit's GoTweenConfig (prime31 GoKit, global namespace): the fluent description of what a GoTween
// animates (Transform properties, a named colour/float/vector member of any target, a position path), its ease,
// iterations and handlers.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoTweenConfig
{
    internal readonly List<AbstractTweenProperty> tweenProperties = new List<AbstractTweenProperty>();
    internal GoEaseType easeType = GoEaseType.Linear;
    internal int iterations = 1;
    internal GoLoopType loopType;
    internal Action<AbstractGoTween> onBeginHandler;
    internal Action<AbstractGoTween> onCompleteHandler;

    public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false)
    {
        return addTweenProperty(ValueTweenProperty.transform(endValue, isRelative, t => t.localPosition, (t, v) => t.localPosition = v));
    }

    public GoTweenConfig position(Vector3 endValue, bool isRelative = false)
    {
        return addTweenProperty(ValueTweenProperty.transform(endValue, isRelative, t => t.position, (t, v) => t.position = v));
    }

    public GoTweenConfig scale(float endValue, bool isRelative = false)
    {
        return scale(new Vector3(endValue, endValue, endValue), isRelative);
    }

    public GoTweenConfig scale(Vector3 endValue, bool isRelative = false)
    {
        return addTweenProperty(ValueTweenProperty.transform(endValue, isRelative, t => t.localScale, (t, v) => t.localScale = v));
    }

    public GoTweenConfig localEulerAngles(Vector3 endValue, bool isRelative = false)
    {
        return addTweenProperty(ValueTweenProperty.transform(endValue, isRelative, t => t.localEulerAngles, (t, v) => t.localEulerAngles = v));
    }

    public GoTweenConfig eulerAngles(Vector3 endValue, bool isRelative = false)
    {
        return addTweenProperty(ValueTweenProperty.transform(endValue, isRelative, t => t.eulerAngles, (t, v) => t.eulerAngles = v));
    }

    public GoTweenConfig positionPath(GoSpline path, bool isRelative = false)
    {
        return addTweenProperty(new PositionPathTweenProperty(path, isRelative));
    }

    public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false)
    {
        return addTweenProperty(ValueTweenProperty.member(propertyName, endValue, isRelative));
    }

    public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
    {
        return addTweenProperty(ValueTweenProperty.member(propertyName, endValue, isRelative));
    }

    public GoTweenConfig vector2Prop(string propertyName, Vector2 endValue, bool isRelative = false)
    {
        return addTweenProperty(ValueTweenProperty.member(propertyName, endValue, isRelative));
    }

    public GoTweenConfig vector3Prop(string propertyName, Vector3 endValue, bool isRelative = false)
    {
        return addTweenProperty(ValueTweenProperty.member(propertyName, endValue, isRelative));
    }

    public GoTweenConfig addTweenProperty(AbstractTweenProperty tweenProp)
    {
        tweenProperties.Add(tweenProp);
        return this;
    }

    public GoTweenConfig setEaseType(GoEaseType easeType)
    {
        this.easeType = easeType;
        return this;
    }

    /// <summary>Plays the tween this many times (-1: for ever); PingPong plays every second time backwards.</summary>
    public GoTweenConfig setIterations(int iterations, GoLoopType loopType)
    {
        this.iterations = iterations;
        this.loopType = loopType;
        return this;
    }

    public GoTweenConfig onBegin(Action<AbstractGoTween> onBegin)
    {
        onBeginHandler = onBegin;
        return this;
    }

    public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
    {
        onCompleteHandler = onComplete;
        return this;
    }
}
