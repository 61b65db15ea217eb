// Stand-in for GoKit's AbstractGoTween and its enums (prime31 GoKit, global namespace): the timing, state and
// handlers shared by GoTween, GoTweenChain and GoTweenFlow.
using System;
using System.Collections;

public enum GoTweenState
{
    Running,
    Paused,
    Complete,
    Destroyed
}

public enum GoLoopType
{
    RestartFromBeginning,
    PingPong
}

public abstract class AbstractGoTween
{
    public int id;
    public GoTweenState state { get; protected set; }
    /// <summary>Length of one iteration.</summary>
    public float duration { get; protected set; }
    /// <summary>Length of all iterations together.</summary>
    public float totalDuration { get; protected set; }
    public float timeScale { get; set; } = 1f;
    public bool autoRemoveOnComplete { get; set; }

    protected int iterations = 1;
    protected GoLoopType loopType;
    /// <summary>Time played so far, 0..totalDuration.</summary>
    internal float elapsed;

    private Action<AbstractGoTween> _onBegin;
    private Action<AbstractGoTween> _onUpdate;
    private Action<AbstractGoTween> _onComplete;
    private bool _didBegin;

    public void setOnBeginHandler(Action<AbstractGoTween> onBegin)
    {
        _onBegin = onBegin;
    }

    public void setOnUpdateHandler(Action<AbstractGoTween> onUpdate)
    {
        _onUpdate = onUpdate;
    }

    public void setOnCompleteHandler(Action<AbstractGoTween> onComplete)
    {
        _onComplete = onComplete;
    }

    public virtual void play()
    {
        state = GoTweenState.Running;
    }

    public virtual void destroy()
    {
        state = GoTweenState.Destroyed;
    }

    /// <summary>For `yield return` in a coroutine: ends once the tween is complete or destroyed.</summary>
    public IEnumerator waitForCompletion()
    {
        while (state != GoTweenState.Complete && state != GoTweenState.Destroyed)
            yield return null;
    }

    /// <summary>Called once before the first step; false makes the tween destroy itself.</summary>
    internal virtual bool begin()
    {
        return true;
    }

    /// <summary>Shows the tween at this time within one iteration (0..duration).</summary>
    internal abstract void apply(float time);

    /// <summary>Advances the tween by deltaTime; true when this step completed it.</summary>
    internal bool update(float deltaTime)
    {
        if (state == GoTweenState.Destroyed)
            return false;
        if (!_didBegin)
        {
            _didBegin = true;
            if (!begin())
            {
                destroy();
                return false;
            }
            _onBegin?.Invoke(this);
        }

        elapsed = Math.Min(elapsed + deltaTime, totalDuration);
        int iteration = 0;
        float time = elapsed;
        if (duration > 0f)
        {
            iteration = (int)Math.Min(Math.Floor(elapsed / duration), iterations < 0 ? int.MaxValue : iterations - 1);
            time = elapsed - iteration * duration;
        }
        apply(loopType == GoLoopType.PingPong && iteration % 2 == 1 ? duration - time : time);
        if (state == GoTweenState.Destroyed)
            return false;
        _onUpdate?.Invoke(this);

        if (elapsed < totalDuration)
            return false;
        state = GoTweenState.Complete;
        _onComplete?.Invoke(this);
        return true;
    }
}
