// Stand-in for iTween (global iTween), ValueTo only: a component added to the GameObject moves a float from "from" to
// "to" over "time" seconds (default 1) after "delay" (default 0), linearly, sending the value each frame to the
// "onupdate" method of "onupdatetarget" (default: the GameObject), then calls "oncomplete" on "oncompletetarget"
// (default: the GameObject). It stops with its GameObject.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    private float _from;
    private float _to;
    private float _time;
    private float _delay;
    private float _elapsed;
    private string _onUpdate;
    private GameObject _onUpdateTarget;
    private string _onComplete;
    private GameObject _onCompleteTarget;

    public static void ValueTo(GameObject target, Hashtable args)
    {
        var tween = target.AddComponent<iTween>();
        tween._from = Convert.ToSingle(args["from"]);
        tween._to = Convert.ToSingle(args["to"]);
        tween._time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
        tween._delay = args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0f;
        tween._onUpdate = args["onupdate"] as string;
        tween._onUpdateTarget = args["onupdatetarget"] as GameObject ?? target;
        tween._onComplete = args["oncomplete"] as string;
        tween._onCompleteTarget = args["oncompletetarget"] as GameObject ?? target;
    }

    private void Update()
    {
        _elapsed += Time.deltaTime;
        if (_elapsed < _delay)
            return;
        float progress = _time > 0f ? Math.Min((_elapsed - _delay) / _time, 1f) : 1f;
        if (_onUpdate != null)
            _onUpdateTarget.SendMessage(_onUpdate, _from + (_to - _from) * progress);
        if (progress < 1f)
            return;
        if (_onComplete != null)
            _onCompleteTarget.SendMessage(_onComplete);
        Destroy(this);
    }
}
