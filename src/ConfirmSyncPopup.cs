/*
 * Asks whether to switch accounts during sync: shows name and level for UserData (old) and
 * NewUserData (new), then reports the choice to the authentication manager.
 */
using LanviMex.Utils;
using TMPro;
using UnityEngine;

public class ConfirmSyncPopup : Popup
{
    [SerializeField] private TextMeshPro OldNameLabel;
    [SerializeField] private TextMeshPro OldLevelLabel;
    [SerializeField] private TextMeshPro NewNameLabel;
    [SerializeField] private TextMeshPro NewLevelLabel;

    public ConfirmSyncPopup Init(GetUserAccountResponse response)
    {
        base.Init();
        // Each label is a localized prefix, a space and the value, e.g. "Level:" and 12 give
        // "Level: 12".
        OldNameLabel.text = LocalizationUtil.getLocalizedString("UI Text/Name:") + " " + response.UserData.Name;
        OldLevelLabel.text = LocalizationUtil.getLocalizedString("UI Text/Level:") + " " + response.UserData.Level;
        NewNameLabel.text = LocalizationUtil.getLocalizedString("UI Text/Name:") + " " + response.NewUserData.Name;
        NewLevelLabel.text = LocalizationUtil.getLocalizedString("UI Text/Level:") + " " + response.NewUserData.Level;
        return this;
    }

    public void ConfirmSync()
    {
        Hide();
        Managers.Authentication.OnConfirmYes();
    }

    public void DoNotSync()
    {
        Hide();
        Managers.Authentication.OnConfirmNo();
    }
}
