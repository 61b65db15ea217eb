/*
 * Shows a rating change and animates a PvP XP bar from the level and points before the change to
 * those after it. init works the old values back from the new ones and sets the bar there;
 * AnimateRoutine then tweens to the new values, so init must run first.
 */
using UnityEngine;
using System.Collections;

public class RatingReward : MonoBehaviour
{
	public TMPro.TextMeshPro Text;
	public PvPXPProgressBar Progress;

	private int _points;
	private int _oldLevel;
	private int _oldPoints;
	private int _newLevel;
	private int _newPoints;

	public void init(int Points, PlayerPvpData playerPvPData)
	{
		_points = Points;
		Text.text = (Points >= 0 ? "+" : string.Empty) + Points;


		_newLevel = playerPvPData.Level;
		_newPoints = playerPvPData.Points;

		_oldPoints = _newPoints - _points;

		// For example, 10 new points after a gain of 25 gives -15, so the old level is one lower
		// with that rank's MaxPoints minus 15.
		if (_oldPoints < 0)
		{
			_oldLevel = _newLevel - 1;
			_oldPoints = Managers.Arena.GetRankData(_oldLevel).MaxPoints + _oldPoints;
		}
		else if (_oldPoints > playerPvPData.NextLevelPoints)
		{
			_oldLevel = _newLevel + 1;
			_oldPoints = _oldPoints - playerPvPData.NextLevelPoints;
		}
		else
		{
			_oldLevel = _newLevel;
		}

		Progress.Init(_oldLevel, _oldPoints);
	}

	public IEnumerator AnimateRoutine()
	{
		yield return StartCoroutine(Progress.ValueTo(_newLevel, _newPoints));
	}
}
