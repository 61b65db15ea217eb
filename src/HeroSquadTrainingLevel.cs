using LanviMex;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows a training rank as pips: the first Level pips are active and the rest hidden. Setting
/// Level redraws them at once.
/// </summary>
public class HeroSquadTrainingLevel : MonoBehaviour
{
  public GameObject[] Pips;

  public GameObject PipsContainer;
  public MeshRenderer PipsFrame;

  private int _level;
  public int Level
  {
    get { return _level; }
    set 
    { 
      _level = value;
      updateLevelDisplay();
    }
  }

  public void Init(int level)
  {
    Level = level;
  }

  private void updateLevelDisplay()
  {
    for (int i = 0; i < Pips.Length; ++i)
    {
      // Example: level 2 with five pips shows pips 0 and 1. Levels of 0 or less show none, and
      // levels at or above the pip count show all of them.
      Pips[i].SetActive(i < _level);
    }
  }
}
