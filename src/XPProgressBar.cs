using System.Collections;
using UnityEngine;

/// <summary>
/// The player's level and the XP gained inside it. The bar spans one level: from that level's
/// base XP to the next level's.
/// </summary>
public class XPProgressBar : MonoBehaviour {
    public tk2dUIProgressBar Progress;
    public TMPro.TextMeshPro LevelText;

    private int _level;

    public int Level {
        get {
            return _level;
        }
        set {
            _level = value;
            LevelText.text = _level.ToString();
            // At the highest known level the span is 0, so the bar shows as full.
            Progress.MinValue = 0;
            Progress.MaxValue = Managers.Player.LevelMaxXP(_level) - Managers.Player.LevelBaseXP(_level);
        }
    }

    /// <summary>
    /// Total XP; the base XP of the current Level is taken off, so Level must be set first.
    /// </summary>
    public int XP {
        set {
            Progress.Value = value - Managers.Player.LevelBaseXP(_level);
        }
    }

    /// <summary>
    /// Coroutine. For each level gained it fills the bar, pulses and raises Level by one, then
    /// moves the bar to the XP inside the final level.
    /// </summary>
    public IEnumerator ValueTo(int Level, int XP) {
        while (Level > this.Level) {
            yield return StartCoroutine(Progress.ValueTo((int)Progress.MaxValue, 1f, 0.1f));

            GoTweenChain pulse = new GoTweenChain();
            pulse.append(new GoTween(transform, 0.2f, new GoTweenConfig().scale(1.1f, false).setEaseType(GoEaseType.QuadOut)));
            pulse.append(new GoTween(transform, 0.2f, new GoTweenConfig().scale(1f, false).setEaseType(GoEaseType.QuadInOut)));
            pulse.play();

            this.Level = this.Level + 1;
            Progress.Percent = 0;
        }

        // A lower level, as after a reset, is taken at once.
        if (Level < this.Level) {
            this.Level = Level;
        }

        yield return StartCoroutine(Progress.ValueTo(XP - Managers.Player.LevelBaseXP(Level), 1f, 0.1f));
    }
}
