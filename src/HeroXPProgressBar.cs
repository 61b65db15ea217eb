using System;
using System.Collections;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class HeroXPProgressBar : MonoBehaviour {
    public tk2dUIProgressBar Progress;
    public TMPro.TextMeshPro LevelText;

    private int _level;
    private TMPro.TextMeshPro _progressText;

    public int Level {
        get {
            return _level;
        }
        set {
            _level = value;
            LevelText.text = Level.ToString();

            if(Level == MaxLevel) {
                Progress.Percent = 1.0f;
            }
            else {
                Progress.MinValue = 0;
                // The bar span is the XP needed inside this level. For example, base 100 and max
                // 250 give 150.
                Progress.MaxValue = Managers.Card.CommanderLevelMaxXP(Level) - Managers.Card.CommanderLevelBaseXP(Level);
            }

            if(_progressText != null) {
                _progressText.text = Progress.Value + "/" + Progress.MaxValue;
            }
        }
    }

    public int XP {
        set {
            Progress.Value = value - Managers.Card.CommanderLevelBaseXP(Level);

            if(_progressText != null) {
                _progressText.text = Progress.Value + "/" + Progress.MaxValue;
            }
        }
    }

    public int MaxLevel {
        get;
        private set;
    }

    void Awake() {
    }

    public void Init(int Level, int XP, int MaxLevel = 0) {
        _progressText = Progress.progressText;

        this.MaxLevel = MaxLevel;

        // Level must be set before XP, because the XP setter subtracts the base XP of the current
        // Level.
        this.Level = Level;
        this.XP = XP;
    }

    /// <summary>
    /// Coroutine. For each level gained, it fills the bar, pulses the scale and raises Level by
    /// one, capped at MaxLevel when one is set. It then tweens to the XP within the final level. The
    /// progress text is attached to the bar only while this runs.
    /// </summary>
    public IEnumerator ValueTo(int Level, int XP) {
        Progress.progressText = _progressText;

        int valueToNum = (this.Level == MaxLevel) ? XP : (int)Progress.MaxValue;

        // Play effects as we level up
        while(Level > this.Level) {
            // Tween to max and back to zero
            yield return StartCoroutine(Progress.ValueTo(valueToNum, 1f, 0.1f));

            // Play levelup effect
            GoTweenChain pulse = new GoTweenChain();
            pulse.append(new GoTween(transform, 0.2f, new GoTweenConfig().scale(1.1f, false).setEaseType(GoEaseType.QuadOut)));
            pulse.append(new GoTween(transform, 0.2f, new GoTweenConfig().scale(1f, false).setEaseType(GoEaseType.QuadInOut)));
            pulse.play();

            // Update level text
            this.Level = (MaxLevel > 0) ? Mathf.Min(this.Level + 1, MaxLevel) : this.Level + 1;

            // Reset progress
            Progress.Percent = 0;
        }

        // Ensure max level
        if(Level == MaxLevel) {
            Progress.MaxValue = 0;
            Progress.MinValue = 0;
        }

        yield return StartCoroutine(Progress.ValueTo(XP - Managers.Card.CommanderLevelBaseXP(Level), 1f, 0.1f));

        Progress.progressText = null;
    }
}
