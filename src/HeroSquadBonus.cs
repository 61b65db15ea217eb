using LanviMex;
using LanviMex.Data;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows a commander's training rank and the boosts earned up to that rank, one per row. It can
/// resize the frame and center the rows.
/// </summary>
public class HeroSquadBonus : MonoBehaviour
{

  public tk2dSlicedSprite Frame;
  public GameObject NoBonusText;
  public TextMeshPro LevelText;

  public HeroSquadBonusRow[] Rows;

  public bool CenterAlign;

  // Controls frame resizing based on max bonuses and if the given hero squad allows for them (health/attack bonus).
  // Squad IP bonuses are constant. Stat bonuses are unique to each squad.
  public bool ResizeFrameToFit = true;

  public int NumBonuses { get; private set; }
  private Vector2 _frameDimensions;

  private List<float> _itemPosY;

  private void Awake()
  {
    // The authored frame size and row heights are recorded once, so every Init resizes and
    // re-centers from the original layout rather than the last one.
    _frameDimensions = new Vector2(Frame.dimensions.x, Frame.dimensions.y);
    _itemPosY = new List<float>();
    for (int i = 0; i < Rows.Length; ++i)
    {
      _itemPosY.Add(Rows[i].transform.localPosition.y);
    }
  }

  public void Init(ServiceDeckCommanderData commander, ServiceHeroTrainingData trainingData, int trainingLevel, bool highlighted = false)
  {
    if (LevelText != null)
    {
      LevelText.text = trainingLevel == 0 ? "No Rank" : "Rank " + trainingLevel;
      LevelText.color = highlighted ? Color.yellow : Color.white;
    }

    if (NoBonusText != null)
    {
      NoBonusText.SetActive(trainingLevel == 0);
    }

    // Base case: no training, active frame not populated
    if (trainingLevel == 0)
    {
      // At rank 0, an empty frame stays visible unless frame resizing is on.
      Frame.gameObject.SetActive(ResizeFrameToFit == false);
      for (int i = 0; i < Rows.Length; ++i)
      {
        Rows[i].gameObject.SetActive(false);
      }
      return;
    }

    // Get all boosts at and before the trainingLevel
    List<ServiceHeroTrainingBoostLevelData> trainingBonuses = Managers.HeroTraining.GetBoostsForLevel(commander.CardID, trainingLevel);

    bool hasIPBonus = false;

    // no bonuses? disable bonus frame
    if (trainingBonuses.Count == 0)
    {
      Frame.gameObject.SetActive(false);
    }
    else // should have bonuses so activate frame and fill it out
    {
      Frame.gameObject.SetActive(true);
      for (int i = 0; i < Rows.Length; ++i)
      {
        // activate if this frame is required
        if (i < trainingBonuses.Count)
        {
          Rows[i].gameObject.SetActive(true);

          if (trainingBonuses[i].IPModifier > 0)
          {
            hasIPBonus = true;
          }

          Rows[i].Init(trainingBonuses[i]);
        }
        else // don't need so disable it.
        {
          Rows[i].gameObject.SetActive(false);
        }
      }
    }

    if (ResizeFrameToFit)
    {
      // only size x if the bonus has an ip bonus
      float newFrameX = hasIPBonus ? _frameDimensions.x : _frameDimensions.x - 90;
      
      // Each unused row removes 55 of height; with 3 rows and 1 bonus, that is 110. The Max keeps
      // extra bonuses from growing the frame.
      float numUnused = Mathf.Max((Rows.Length - trainingBonuses.Count), 0);
      float newFrameY = _frameDimensions.y - (numUnused * 55);

      Frame.dimensions = new Vector2(newFrameX, newFrameY);
    } 
    
    if (CenterAlign)
    {
      // One bonus sits at the middle row's height, and two sit half a row spacing either side of
      // it, so both cases need at least two rows. Three or more use the authored positions.
      if (trainingBonuses.Count == 1)
      {
        Rows[0].transform.localPosition = new Vector3(Rows[0].transform.localPosition.x  , _itemPosY[1], Rows[0].transform.localPosition.z);
      }
      else if (trainingBonuses.Count == 2)
      {
        float halfOffset = (_itemPosY[1] - _itemPosY[0]);

        Rows[0].transform.localPosition = new Vector3(Rows[0].transform.localPosition.x , _itemPosY[1] - (halfOffset * 0.5f), Rows[0].transform.localPosition.z);
        Rows[1].transform.localPosition = new Vector3(Rows[1].transform.localPosition.x, _itemPosY[1] + (halfOffset * 0.5f), Rows[1].transform.localPosition.z); 
      }
      else if (Rows.Length > 2)
      {
        Rows[0].transform.localPosition = new Vector3(Rows[0].transform.localPosition.x  , _itemPosY[0], Rows[0].transform.localPosition.z);
        Rows[1].transform.localPosition = new Vector3(Rows[1].transform.localPosition.x  , _itemPosY[1], Rows[1].transform.localPosition.z);
        Rows[2].transform.localPosition = new Vector3(Rows[2].transform.localPosition.x  , _itemPosY[2], Rows[2].transform.localPosition.z);
      }
    }

    // Rank 0 returns before reaching this line, so NumBonuses then keeps its earlier value.
    NumBonuses = trainingBonuses.Count;
  }
}
