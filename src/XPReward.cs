using System.Collections;
using UnityEngine;

/// <summary>
/// An XP prize in the reward list: "+XP" and the player's level bar, which fills from the XP
/// before the reward to the XP now.
/// </summary>
public class XPReward : MonoBehaviour
{
    public TMPro.TextMeshPro Text;
    public XPProgressBar Progress;

    private int _oldLevel;
    private int _oldXP;
    private int _newLevel;
    private int _newXP;

    /// <summary>
    /// Works back from the player's data, which already includes the reward. XP is a running
    /// total, so the old level is the highest one whose base XP the old total reaches.
    /// </summary>
    public void init(int xp, ServiceUserData userData)
    {
        Text.text = "+" + xp;

        _newLevel = userData.Level;
        _newXP = userData.XP;
        _oldXP = Mathf.Max(_newXP - xp, 0);
        _oldLevel = _newLevel;
        while (_oldLevel > 1 && _oldXP < Managers.Player.LevelBaseXP(_oldLevel))
        {
            _oldLevel--;
        }

        Progress.Level = _oldLevel;
        Progress.XP = _oldXP;
    }

    public IEnumerator AnimateRoutine()
    {
        yield return StartCoroutine(Progress.ValueTo(_newLevel, _newXP));
    }
}
