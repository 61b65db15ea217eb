/*
 * Runs the guild-creation form. Awake builds one badge toggle per guild icon in a seven-column
 * grid, and Init resets the form and shows the creation cost. CreateGuild checks the name and the
 * player's coins, creates the guild, and only if a guild then exists sends the recruitment type,
 * minimum rank, greeting and badge as settings before hiding. The minimum-rank stepper stays
 * between 0 and the player's PvP level, and the badge preview follows the toggle group's
 * selection.
 */
using System.Collections;
using System.Collections.Generic;
using LanviMex.Utils;
using static DorvaDex.AbstractManagers;
using TMPro;
using UnityEngine;

public class CreateGuildPopup : Popup
{
	public tk2dUITextInput GuildNameInputField;
	public tk2dUIToggleButtonGroup GuildType;

	public tk2dUITextInput GreetingInputField;

	public PVPTierBar MinRankPanel;
	public tk2dUIItem MinRankLeftButton;
	public tk2dUIItem MinRankRightButton;

	public TextMeshPro[] CostTexts;

	public tk2dUIScrollableArea BadgeScrollArea;
    public tk2dUIToggleButtonGroup BadgeToggleGroup;
    public tk2dSprite SelectedBadge;
    public GameObject BadgePrefab;

    /// <summary>
    /// Kept between 0 and PlayerPvPData.Level by the stepper methods, and reset to 0 by Init.
    /// </summary>
    private int minRank = 0;

    private void Awake()
	{
        tk2dUIToggleButton[] items = new tk2dUIToggleButton[Managers.Guild.GuildIcons.Count];
        for (int i = 0; i < items.Length; i++)
        {
            ServiceGuildIconData icon = Managers.Guild.GuildIcons[i];
            tk2dUIToggleButton button = Instantiate(BadgePrefab).GetComponent<tk2dUIToggleButton>();
            button.gameObject.SetActive(true);
            items[i] = button;
            button.transform.SetParent(BadgeScrollArea.contentContainer.transform, true);
            // Seven badges per row. For example, i = 9 gives column 2 and row 1, so x = -2.7 + 1.8
            // = -0.9 and y = -0.6 - 0.9 = -1.5.
            button.transform.localPosition = new Vector3(-2.7f + 0.9f * (i % 7), -0.6f - (i / 7) * 0.9f, 0);
            // The On and Off states get the same icon sprite, so a badge shows its icon whether or
            // not it is selected.
            button.transform.Find("On").Find("Badge").GetComponent<tk2dSprite>().SetSprite(icon.Name);
            button.transform.Find("Off").Find("Badge").GetComponent<tk2dSprite>().SetSprite(icon.Name);
        }

        // Uses integer division. For example, 10 icons give 1.2 + 1 * 0.9 = 2.1.
        BadgeScrollArea.ContentLength = 1.2f + (items.Length / 7) * 0.9f;
        // Buttons are added in GuildIcons order, so SelectedIndex can be used directly to index
        // GuildIcons in CreateGuild.
        BadgeToggleGroup.AddNewToggleButtons(items);
    }

	public CreateGuildPopup Init()
	{
		base.Init();

		foreach(TextMeshPro tmp in CostTexts)
		{
			tmp.text = Managers.Guild.CreateGuildCost.ToString();
		}

		GuildNameInputField.Text = string.Empty;
		GuildType.SelectedIndex = 0;
		GreetingInputField.Text = string.Empty;
        BadgeToggleGroup.SelectedIndex = 0;
        minRank = 0;
        // Refreshes the arrow buttons and the tier panel for the reset rank.
        UpdateMinRankDisplay();

        return this;
	}

	public IEnumerator CreateGuild()
	{
		// An empty name or too few coins shows a 4-second message and ends the coroutine before
		// any request is sent.
		if(GuildNameInputField.Text == string.Empty)
		{
			Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/Enter Guild Name Message", string.Empty), null, null, 4f, 0, 600, 208, false);
			yield break;
		}
		if(Managers.Player.SoftCurrency < Managers.Guild.CreateGuildCost)
		{
			Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/Not Enough Coins Guild Message", string.Empty), null, null, 4f, 0, 600, 208, false);
			yield break;
		}

        // Toggle index 1 maps to status 1 and index 2 to status 2; any other index gives 0.
        int recruitmentStatus = 0;
        if (GuildType.SelectedIndex == 1)
        {
            recruitmentStatus = 1;
        } else if (GuildType.SelectedIndex == 2)
        {
            recruitmentStatus = 2;
        }
        string message = GreetingInputField.Text;
        int iconId = Managers.Guild.GuildIcons[BadgeToggleGroup.SelectedIndex].IconId;

        // Touch stays off on success because the popup hides; it is turned back on only when no
        // guild was created.
        IsTouchEnabled = false;
        // The response is ignored. Success is judged afterwards by whether Managers.Guild.Guild is
        // set.
        yield return StartCoroutine(Managers.Guild.CreateGuild(GuildNameInputField.Text, delegate(CreateGuildResponse response) { return; }));
        
        if(Managers.Guild.Guild != null)
        {
            // Uses the created guild's name together with the values captured before the create
            // request.
            yield return StartCoroutine(Managers.Guild.SetGuildSettings(Managers.Guild.Guild.Name, recruitmentStatus, minRank, message, iconId, null));
            Hide();
        }
        else
        {
            IsTouchEnabled = true;
        }
    }

    public void DecrementMinRank()
    {
        if(minRank == 0)
        {
            return;
        }
        minRank--;
        UpdateMinRankDisplay();
    }

    public void IncrementMinRank()
    {
        // The upper bound is the player's current PvP level.
        if(minRank == Managers.Arena.PlayerPvPData.Level)
        {
            return;
        }
        minRank++;
        UpdateMinRankDisplay();
    }

    private void UpdateMinRankDisplay()
    {
        // Each arrow is hidden once its bound is reached.
        MinRankLeftButton.gameObject.SetActive(minRank > 0);
        MinRankRightButton.gameObject.SetActive(minRank < Managers.Arena.PlayerPvPData.Level);
        MinRankPanel.initialize(Managers.Arena.GetRankData(minRank), minRank);
    }

    public void OnBadgeSelect()
    {
        // Copies the sprite id from the selected button's On badge into the preview sprite.
        SelectedBadge.SetSprite(BadgeToggleGroup.SelectedToggleButton.transform.Find("On").Find("Badge").GetComponent<tk2dSprite>().spriteId);
    }
}
