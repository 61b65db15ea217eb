/*
 * Shows an arena rank and the player's points within it. Setting Level looks up the rank data,
 * sets the bar's range from base to max points, and switches plates, icons and the separate
 * platinum bar on or off. Setting XP then places the points on whichever bar is shown. Level is
 * read back from the label text, so it must be set before XP, as Init does. ValueTo animates
 * across ranks one step at a time, filling or draining the bar and pulsing the object at each
 * step.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using LanviMex.Data;

public class PvPXPProgressBar : MonoBehaviour {

	public tk2dUIProgressBar Progress;
	public tk2dUIProgressBar PlatinumProgress;
	public tk2dSlicedSprite FrontPlate;
	public tk2dSprite EndPlate;
	public tk2dSprite TrophyIcon;
	public tk2dSprite PlatinumTrophyIcon;
	public TextMeshPro LevelText;

	public int Level
	{
		get
		{
			// Parses the label, so it only works after the setter has written a number into it.
			return int.Parse(LevelText.text);
		}
		set
		{
			ServicePVPLevelData rankData = Managers.Arena.GetRankData(value);

			LevelText.text = value.ToString();
			Progress.MinValue = rankData.BasePoints;
			Progress.MaxValue = rankData.MaxPoints;
			Progress.progressTextFormat = "{0}/{1}";

            // Every element is first reset to its regular-rank state, and the platinum block below
            // overrides that state. The result therefore does not depend on the rank shown before.
            if(PlatinumProgress != null)
            {
                PlatinumProgress.gameObject.SetActive(false);
            }

            if(PlatinumTrophyIcon != null)
            {
                PlatinumTrophyIcon.gameObject.SetActive(false);
            }

			LevelText.gameObject.SetActive(true);
			Progress.gameObject.SetActive(true);

			if(FrontPlate != null)
			{
				FrontPlate.gameObject.SetActive(true);
			}

			if(EndPlate != null)
			{
				EndPlate.gameObject.SetActive(true);
			}

			if(TrophyIcon != null)
			{
				TrophyIcon.gameObject.SetActive(true);
			}

			if (rankData.IsPlatinum)
			{
				LevelText.gameObject.SetActive(false);
				
				if(FrontPlate != null)
				{
					FrontPlate.gameObject.SetActive(false);
				}

				if(EndPlate != null)
				{
					EndPlate.gameObject.SetActive(false);
				}

                if(PlatinumProgress != null)
                {
                    PlatinumProgress.gameObject.SetActive(true);
					Progress.gameObject.SetActive(false);
                }
                else
                {	
					// Without a separate platinum bar, Progress stays visible but shows a single
					// number, and its range is collapsed by setting MaxValue to 0.
					Progress.progressTextFormat = "{0}";
					Progress.MaxValue = 0;
                }

                if(PlatinumTrophyIcon != null)
                {
                    PlatinumTrophyIcon.gameObject.SetActive(true);
                    TrophyIcon.gameObject.SetActive(false);
                }
			}
			else
			{
				// Hides the points text when the rank has no span, that is, when MaxPoints is not
				// above BasePoints.
				Progress.progressText.gameObject.SetActive(Progress.MaxValue > Progress.MinValue);
			}

			if(FrontPlate != null)
			{
                FrontPlate.SetSprite("icon_tierPlate_" + rankData.Image);
			}

			if(EndPlate != null)
			{
                EndPlate.SetSprite("icon_tierPlateEnd_" + rankData.Image);
			}

			if(TrophyIcon != null)
			{
				if(rankData.IsPlatinum)
				{
					TrophyIcon.SetSprite("icon_crown_97");
				}
				else
				{
					TrophyIcon.SetSprite("icon_tier_" + rankData.Image);
				}
			}
		}
	}

	/// <summary>
	/// For a platinum rank, subtracts the BasePoints of the currently shown Level from the total.
	/// For example, 1350 total with base 1200 sets 150. A regular rank's bar range starts at
	/// BasePoints, so it takes the total as is.
	/// </summary>
	public int XP
	{
		set
		{
			ServicePVPLevelData rankData = Managers.Arena.GetRankData(Level);

			// PlatinumProgress is used only when it is assigned; otherwise the platinum offset
			// goes onto Progress.
			if(rankData.IsPlatinum && PlatinumProgress != null)
			{
				PlatinumProgress.Value = value - rankData.BasePoints;
			}
			else
			{
				Progress.Value = rankData.IsPlatinum ? value - rankData.BasePoints : value;
			}
		}
	}

	public void Init(int Level, int XP)
	{
		this.Level = Level;
		this.XP = XP;
	}

	public IEnumerator ValueTo( int Level, int XP )
	{
		// Level is the parameter and this.Level is the rank shown. Going from 3 to 5, the loop
		// fills rank 3, steps to 4 and restarts at 0 percent, fills 4, and steps to 5. The code
		// after the loop then tweens to XP. Going down, the bar drains to MinValue and each lower
		// rank restarts full.
		while(Level != this.Level)
		{
			yield return StartCoroutine(Progress.ValueTo(Level > this.Level ? Progress.MaxValue : Progress.MinValue, 1f, 0.1f));

			GoTweenChain pulse = new GoTweenChain();
			pulse.append(new GoTween(transform, 0.1f, new GoTweenConfig().scale(1.1f).setEaseType( GoEaseType.CircOut )));
			pulse.append(new GoTween(transform, 0.1f, new GoTweenConfig().scale(1f).setEaseType( GoEaseType.CircIn )));
			pulse.play();

			bool up = Level > this.Level;
			this.Level += up ? 1 : -1;
			// Runs after the Level setter has installed the new rank's range, so the percent
			// applies to that range.
			Progress.Percent = up ? 0f : 1f;
		}

		ServicePVPLevelData tierData = Managers.Arena.GetRankData(Level);

		if(tierData.IsPlatinum && PlatinumProgress != null)
		{
			// The platinum bar restarts from zero and animates to XP as given.
			PlatinumProgress.Value = 0;
			yield return StartCoroutine(PlatinumProgress.ValueTo(XP, 1f, 0.1f));
		}
		else
		{
			yield return StartCoroutine(Progress.ValueTo(XP, 1f, 0.1f));			
		}
	}
}
