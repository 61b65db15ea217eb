// Stand-in for GoKit's GoTween (prime31 GoKit, global namespace): moves the target's properties from their values
// at the tween's start to the configured end values over the duration, with the ease. A tween whose target is a
// destroyed Unity object ends quietly.
using System;
using System.Collections.Generic;

public class GoTween : AbstractGoTween
{
    public object target { get; private set; }

    private readonly GoEaseType _easeType;
    private readonly List<AbstractTweenProperty> _properties = new List<AbstractTweenProperty>();

    public GoTween(object target, float duration, GoTweenConfig config, Action<AbstractGoTween> onComplete = null)
    {
        this.target = target;
        this.duration = duration;
        autoRemoveOnComplete = true;
        _easeType = config.easeType;
        iterations = config.iterations;
        loopType = config.loopType;
        totalDuration = iterations < 0 ? float.PositiveInfinity : iterations * duration;
        // A config may be reused for several tweens, so each tween gets its own copy of the properties.
        foreach (var property in config.tweenProperties)
            _properties.Add(property.clone());
        setOnBeginHandler(config.onBeginHandler);
        setOnCompleteHandler(onComplete ?? config.onCompleteHandler);
    }

    internal override bool begin()
    {
        if (targetIsGone())
            return false;
        // Start values are taken now, so a tween later in a chain starts where the earlier ones left off.
        _properties.RemoveAll(p => !p.init(target));
        return true;
    }

    internal override void apply(float time)
    {
        if (targetIsGone())
        {
            destroy();
            return;
        }
        float progress = duration > 0f ? GoEasing.ease(_easeType, time / duration) : 1f;
        foreach (var property in _properties)
            property.tick(progress);
    }

    private bool targetIsGone()
    {
        return target is UnityEngine.Object unityObject && unityObject == null;
    }
}
