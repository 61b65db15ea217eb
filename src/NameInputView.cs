using UnityEngine;
using LanviMex.Utils;

/// <summary>
/// Tutorial step: enter the player's name. The name is saved through PlayerManager, which sends it
/// to the server, and the tutorial then hears "nameEntered".
/// </summary>
public class NameInputView : MonoBehaviour
{
    public tk2dUITextInput NameInput;

    public void Show()
    {
        transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        gameObject.SetActive(true);
        NameInput.Text = string.Empty;

        ScreenUtil.SetSortingLayer(gameObject, "TutorialMessage", true);

        GoTweenChain popInAnim = new GoTweenChain();
        popInAnim.autoRemoveOnComplete = true;
        popInAnim.append(new GoTween(transform, 0.1f, new GoTweenConfig().scale(new Vector3(1.1f, 1.1f, 1.1f)).setEaseType(GoEaseType.QuadIn)));
        popInAnim.append(new GoTween(transform, 0.075f, new GoTweenConfig().scale(Vector3.one).setEaseType(GoEaseType.QuadOut)));
        popInAnim.play();
    }

    /// <summary>
    /// Button handler. Spaces around the name are dropped, and an empty name is refused.
    /// </summary>
    public void OnSubmit()
    {
        string name = NameInput.Text.Trim();
        if (name.Length == 0)
        {
            Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Please enter a name.", "Enter Name Message"));
            return;
        }

        Managers.Player.PlayerName = name;

        GoTweenChain popOutAnim = new GoTweenChain();
        popOutAnim.autoRemoveOnComplete = true;
        popOutAnim.setOnCompleteHandler(delegate(AbstractGoTween a)
        {
            Managers.Tutorial.EventTriggered("nameEntered");
            Destroy(gameObject);
        });
        popOutAnim.append(new GoTween(transform, 0.075f, new GoTweenConfig().scale(new Vector3(1.1f, 1.1f, 1.1f)).setEaseType(GoEaseType.QuadOut)));
        popOutAnim.append(new GoTween(transform, 0.1f, new GoTweenConfig().scale(new Vector3(0.5f, 0.5f, 0.5f)).setEaseType(GoEaseType.QuadIn)));
        popOutAnim.play();
    }
}
