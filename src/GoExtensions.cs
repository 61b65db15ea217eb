/*
 * Stopwatch measures real time since it was built and since its last mark. WaitForTween adds and
 * plays a Go tween as soon as it is built, and a coroutine that yields it waits until the tween is
 * complete or destroyed.
 */
using UnityEngine;

public class Stopwatch
{
	private float _startTime;
	private float _mark;

	public Stopwatch()
	{
		_startTime = Time.realtimeSinceStartup;
		_mark = _startTime;
	}

	public float Elapsed
	{ get { return Time.realtimeSinceStartup - _startTime; } }

	public float ElapsedSinceMark
	{ get { return Time.realtimeSinceStartup - _mark; } }

	/// <summary>
	/// Returns the time since the previous mark, or since construction on the first call, and then
	/// moves the mark to now.
	/// </summary>
	public float Mark()
	{
		float rtn = ElapsedSinceMark;
		_mark = Time.realtimeSinceStartup;

		return rtn;
	}
}

public class WaitForTween : CustomYieldInstruction
{
	private GoTween _tween;

	public WaitForTween(GoTween tween)
	{
		_tween = tween;
		Go.addTween(tween);
		tween.play();
	}

	public override bool keepWaiting
	{
	get { return _tween.state != GoTweenState.Complete && _tween.state != GoTweenState.Destroyed; }
	}
}
