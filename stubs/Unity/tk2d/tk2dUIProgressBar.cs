// Stand-in for 2D Toolkit's tk2dUIProgressBar as the project modified it (global namespace): the bar
// holds a Value between MinValue and MaxValue, Percent is where Value lies in that range (0..1), and
// progressText shows progressTextFormat filled with Value and MaxValue. ValueTo and PercentTo move the
// value over time on the frame loop when the caller runs them as coroutines.
using System;
using System.Collections;
using UnityEngine;

public class tk2dUIProgressBar : MonoBehaviour
{
    /// <summary>The label showing the value; may be null.</summary>
    public TMPro.TextMeshPro progressText;
    /// <summary>Format of the label: {0} is the value, {1} the maximum.</summary>
    public string progressTextFormat = "{0}/{1}";

    private float _minValue;
    private float _maxValue = 1f;
    private float _value;

    public float MinValue
    {
        get { return _minValue; }
        set { _minValue = value; UpdateText(); }
    }

    public float MaxValue
    {
        get { return _maxValue; }
        set { _maxValue = value; UpdateText(); }
    }

    public float Value
    {
        get { return _value; }
        set { _value = value; UpdateText(); }
    }

    /// <summary>Where Value lies between MinValue and MaxValue, from 0 to 1; setting it sets Value.</summary>
    public float Percent
    {
        get
        {
            float range = _maxValue - _minValue;
            if (range == 0f)
            {
                return _value >= _maxValue ? 1f : 0f;
            }
            return Mathf.Clamp((_value - _minValue) / range, 0f, 1f);
        }
        set { Value = _minValue + Mathf.Clamp(value, 0f, 1f) * (_maxValue - _minValue); }
    }

    /// <summary>After delay seconds, moves Value to target over duration seconds, then calls onComplete.</summary>
    public IEnumerator ValueTo(float target, float duration, float delay = 0f, Action onComplete = null)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        float start = _value;
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            Value = start + (target - start) * (t / duration);
            yield return null;
        }
        Value = target;
        onComplete?.Invoke();
    }

    /// <summary>ValueTo for the value at the given percent of the range.</summary>
    public IEnumerator PercentTo(float target, float duration, float delay = 0f, Action onComplete = null)
    {
        return ValueTo(_minValue + Mathf.Clamp(target, 0f, 1f) * (_maxValue - _minValue), duration, delay, onComplete);
    }

    private void UpdateText()
    {
        if (progressText != null)
        {
            progressText.text = string.Format(progressTextFormat, Mathf.RoundToInt(_value), Mathf.RoundToInt(_maxValue));
        }
    }
}
