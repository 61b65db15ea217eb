/*
 * Sets up a general popup with a title, a message, an action label and an optional image sprite or
 * loaded prefab, then runs a caller-supplied callback when the action button is clicked. Init
 * fills the texts and wires the button. setOnAction may come before or after Init, because
 * OnAction reads the callback only at click time.
 */
using System;
using UnityEngine;

public class CallToActionPopup : Popup {
    public tk2dUIItem ActionButton;

    public TMPro.TextMeshPro Title;
    public TMPro.TextMeshPro Message;
    public TMPro.TextMeshPro[] ActionTexts;
    public tk2dSprite ActionImage;
    public AssetPrefab ActionPrefab;

    public tk2dSlicedSprite Panel;
    public tk2dUILayout Frame;

    public GameObject CancelButton;
    public TMPro.TextMeshPro[] CancelTexts;

    public GameObject KongButton;

    private Action<CallToActionPopup> _OnAction;
    private bool DontHideOnAction;


    /// <summary>
    /// Returns this so calls can be chained. Every label in ActionTexts and CancelTexts gets the
    /// same string. With no image and no prefab, both visuals stay hidden and the frame is reshaped
    /// by fixed offsets.
    /// </summary>
    public CallToActionPopup Init(string Title, string Message, string Action, string ImageName = null, string PrefabName = null, bool DontHideOnAction = false, bool ShowCancelButton = false, string Cancel = "") {
        base.Init();

        this.Title.text = Title;
        this.Message.text = Message;
        foreach (var actionText in ActionTexts) {
            actionText.text = Action;
        }
        foreach (var actionText in CancelTexts) {
            actionText.text = Cancel;
        }
        KongButton.SetActive(false);
        ActionImage.gameObject.SetActive(ImageName != null);
        ActionPrefab.gameObject.SetActive(PrefabName != null);

        if (ImageName == null && PrefabName == null) {
            ActionImage.gameObject.SetActive(false);
            Vector3 topRight = new Vector3(0f, 0.5f, 0f);
            Vector3 bottomLeft = new Vector3(0f, -0.5f, 0f);
            Frame.Reshape(topRight, bottomLeft, true);
        }
        else {
            if (ImageName != null) {
                ActionImage.SetSprite(ImageName);
            }
            if (PrefabName != null) {
                ActionPrefab.LoadAsset(PrefabName, 0);
            }
        }
        ActionButton.OnClick += OnAction;

        this.DontHideOnAction = DontHideOnAction;
        CancelButton.SetActive(ShowCancelButton);
        // Only x changes: 1.7 when the cancel button is visible, 3 otherwise. y and z keep their
        // current values.
        ActionButton.transform.localPosition = new Vector3(ShowCancelButton ? 1.7f : 3f, ActionButton.transform.localPosition.y, ActionButton.transform.localPosition.z);
        return this;
    }

    public void setOnAction(Action<CallToActionPopup> callback) {
        _OnAction = callback;
    }

    /// <summary>
    /// The callback runs first, then the popup hides unless DontHideOnAction was passed to Init.
    /// </summary>
    public void OnAction() {
        if (_OnAction != null)
            _OnAction(this);

        if (!DontHideOnAction)
            Hide();
    }

    public void ShowKongPopup() {
        Messenger.Broadcast("DISPLAY_KONG_PANEL");
        Hide();
    }
}
