/*
 * Shows a rounded number with a prefix and animates it linearly; the tween writes through the
 * count property, so every step refreshes the label.
 */
using UnityEngine;

public class Counter : MonoBehaviour
{
    public TMPro.TextMeshPro CountText;
    public string Prefix = string.Empty;

    private float _count = 0.0f;
    public float count {
        get {
            return _count;
        }

        set {
            updateCount(value);
        }
    }

    void Awake()
    {
        CountText.text = Prefix + Mathf.RoundToInt(_count).ToString();
    }

    public float AnimateCount(float newCount, float minDuration = 0.1f, float maxDuration = 1.0f) {
        // The change is divided by 50 and clamped: 0 to 20 gives 0.4 s, 0 to 500 gives 1 s, and 0
        // to 1 gives 0.1 s.
        float duration = Mathf.Max(minDuration, Mathf.Min(maxDuration, Mathf.Abs(newCount - count) / 50f));

        Go.killAllTweensWithTarget(this);

        Go.addTween(new GoTween(
            this,
            duration,
            new GoTweenConfig().floatProp("count", newCount, false).setEaseType(GoEaseType.Linear)
        ));

        return duration;
    }

    private void updateCount(float newCount) {
        _count = newCount;
        CountText.text = Prefix + Mathf.RoundToInt(_count).ToString();
    }
}
