/*
 * Yes/no dialog whose callback gets true from OnYes and false when hidden any other way.
 * _triggered limits it to one call per Init.
 */
using System;
using TMPro;

public class ConfirmPopup : Popup
{
    public tk2dUIItem YesButton;
    public tk2dUIItem NoButton;
    public TextMeshPro Title;
    public TextMeshPro Message;

    private Action<bool> _OnConfirm;
    private bool _triggered;

    public ConfirmPopup()
    {
    }

    public ConfirmPopup Init(string Title, string Message, Action<bool> OnConfirm)
    {
        base.Init();
        this.Title.text = Title;
        this.Message.text = Message;
        _OnConfirm = OnConfirm;
        _triggered = false;
        return this;
    }

    private void OnYes()
    {
        _triggered = true;
        if (_OnConfirm != null)
            _OnConfirm(true);
        Hide();
    }

    public override void Hide()
    {
        // OnYes sets _triggered before its own Hide, so this override then skips the false call.
        if (_triggered == false)
        {
            _triggered = true;
            if (_OnConfirm != null)
                _OnConfirm(false);
        }

        base.Hide();
    }
}
