using LanviMex.Data;
using System;
using UnityEngine;
/// <summary>
/// Popup that sequentially shows what the player can do in the hero squad event
/// </summary>
public class HeroSquadIntroPopup : Popup
{
    // UI Objects
    public GameObject StepScroller;
    public AssetPrefab ImageAsset;
    public AssetPrefab ItemIconAsset;
    // Step
    int _stepIndex;
    // Localized strings
    string _eventName;
    string _currencyName;

    /// <summary>
    /// Called on awake
    /// </summary>
    void Awake()
    {
        // The listener lives from Awake to OnDestroy, so tutorial actions reach the popup even
        // while it is hidden.
        Messenger<TutorialAction>.AddListener("TUTORIAL_ACTION", OnTutorialAction);
    }

    /// <summary>
    /// Called on mono destroy
    /// </summary>
    void OnDestroy()
    {
        Messenger<TutorialAction>.RemoveListener("TUTORIAL_ACTION", OnTutorialAction);
    }

    /// <summary>
    /// Inits the popup
    /// </summary>
    /// <returns></returns>
    public override Popup Init()
    {
        base.Init();
        // step
        _stepIndex = 0;
        // string args
        _eventName = Managers.Events.CurrentHeroSquadEvent != null ? Managers.Events.CurrentHeroSquadEvent.Name : String.Empty;
        // currency
        ServiceItemData item = Managers.Items.GetItem(Managers.HeroTraining.GetTrainingReqForLevel(1).IngredientID);
        // The currency is the ingredient required for training level 1, and its name is empty if
        // the item is not found.
        _currencyName = item != null ? item.NamePlural : String.Empty;
        // icon
        if (item != null)
            ItemIconAsset.LoadAsset(item.AssetPrefab, "Prefabs/", "Prefabs/LoadWheel");
        // event image
        if (Managers.Events.CurrentHeroSquadEvent != null)
            ImageAsset.LoadAsset(Managers.Events.CurrentHeroSquadEvent.ImagePrefab, "Prefabs/", "Prefabs/LoadWheel");
        // set first message
        updateTutorialMessage();
        // center
        StepScroller.transform.localPosition += new Vector3(Mathf.Max(Managers.Screen.MaxScreenWidth - Managers.Screen.ScreenWidth,
            0f) * 0.5f, 0, 0);
        return this;
    }

    /// <summary>
    /// Tutorial Action
    /// </summary>
    /// <param name="action"></param>
    void OnTutorialAction(TutorialAction action)
    {
        switch (action.Name)
        {
            case "advanceHeroSquadIntro":
                // animate in new step
                GoTweenChain chain = new GoTweenChain();
                // The tweens are relative, so each advance shifts the scroller 6.5 left and then
                // 0.5 back, a net shift of -6.0 over 0.25 seconds.
                chain.append(new GoTween(StepScroller.transform, 0.15f,
                    new GoTweenConfig().localPosition(new Vector3(-6.5f, 0f, 0f), true).setEaseType(GoEaseType.QuadIn)));
                chain.append(new GoTween(StepScroller.transform, 0.1f,
                    new GoTweenConfig().localPosition(new Vector3(0.5f, 0f, 0f), true).setEaseType(GoEaseType.QuadOut)));
                chain.play();
                // The message is updated at once, not when the tween finishes.
                updateTutorialMessage();
                break;
            case "hideHeroSquadIntro":
                Hide();
                break;
        }
    }

    /// <summary>
    /// Update tutorial message properties
    /// </summary>
    void updateTutorialMessage()
    {
        // find tutorial view
        TutorialMessageView messageView = transform.parent.GetComponentInChildren<TutorialMessageView>();
        // A TutorialMessageView must sit under this popup's parent, and its current text has {x}
        // and {y} filled in after each step.
        string text = messageView.Text.text;
        messageView.Text.text = text.Replace("{x}", _eventName).Replace("{y}", _currencyName);
    }
}
