/*
 * Plays a scripted dialogue one speech line at a time, with non-enemy speakers on the left and
 * enemy speakers on the right. Init resets the index to -1 and hides both sides, and OnShow starts
 * the ShowNextSpeechLine coroutine. Each run of that coroutine compares the line on screen with
 * the following one. It slides the old portrait out and the new one in when the speaker or side
 * changes, or pulses the portrait when the same speaker continues. FormatCharacterAndSpeech loads
 * the portrait, then PositionAndResizeBubble places and sizes the bubble beside it. After the last
 * line the coroutine calls OnAction, which runs the callback and may hide the popup.
 */
using System.Collections;
using System.Collections.Generic;
using LanviMex.Data;
using LanviMex.Utils;
using TMPro;
using UnityEngine;

public class CharacterSpeechPopup : Popup
{
    public tk2dSprite LeftCharacter;
    public tk2dSlicedSprite LeftSpeechBubble;
    public TextMeshPro LeftSpeechText;
    public tk2dSprite RightCharacter;
    public tk2dSlicedSprite RightSpeechBubble;
    public TextMeshPro RightSpeechText;
    /// <summary>
    /// Init binds all three anchors to the popup manager's V2Camera.
    /// </summary>
    public tk2dCameraAnchor leftAnchor, rightAnchor, upperRightAnchor;

    private List<SpeechLine> speechLines;
    /// <summary>
    /// Index of the line now on screen; -1 before the first line, so the first ShowNextSpeechLine
    /// sees no current line and shows index 0.
    /// </summary>
    private int currentIndex;
    private ServiceAchievementData questData;

    /// <summary>
    /// Local x at which a portrait sits off screen: -7 for the left speaker, +7 for the enemy
    /// speaker.
    /// </summary>
    private const float OFFSCREEN_POS_X = 7;
    private System.Action _OnAction;
    /// <summary>
    /// The field defaults to false, but Init's parameter defaults to true, so a plain Init(lines)
    /// keeps the popup open after OnAction.
    /// </summary>
    private bool DontHideOnAction = false;
    private bool touchEnabled = false;

    public CharacterSpeechPopup()
    {
    }

    /// <summary>
    /// Must run before the popup is shown; stores the list reference and returns this for chaining.
    /// </summary>
    public CharacterSpeechPopup Init(List<SpeechLine> lines, bool DontHideOnAction = true)
    {
        base.Init();
        // Turns off the base pop animation, so the portrait tweens in ShowNextSpeechLine are the
        // only entrance motion.
        PopAnimation = TPopAnimation.None;
        speechLines = lines;
        currentIndex = -1;
        this.DontHideOnAction = DontHideOnAction;

        // Both sides start hidden; a character or bubble is activated only when a line for its
        // side is shown.
        LeftCharacter.gameObject.SetActive(false);
        LeftSpeechBubble.gameObject.SetActive(false);
        RightCharacter.gameObject.SetActive(false);
        RightSpeechBubble.gameObject.SetActive(false);

        leftAnchor.AnchorCamera = Managers.Popup.V2Camera;
        rightAnchor.AnchorCamera = Managers.Popup.V2Camera;
        upperRightAnchor.AnchorCamera = Managers.Popup.V2Camera;

        questData = null;

        return this;
    }

    public override void OnShow()
    {
        base.OnShow();
        StartCoroutine(ShowNextSpeechLine());
    }

    public void SetQuestData(ServiceAchievementData questData)
    {
        this.questData = questData;
    }

    private void FormatCharacterAndSpeech(tk2dSprite character, tk2dSlicedSprite bubble, TextMeshPro text,
        SpeechLine speech)
    {
        // Sprite names derive from Picture, e.g. Picture "Boss" gives "Boss_dialog" and
        // "Boss_dialog_flipped".
        string portraitImageName = speech.Picture + "_dialog";
        string flippedPortraitImageName = portraitImageName + "_flipped";
        // Enemy lines pass candidate names in the order flipped, plain, placeholder, and decide on
        // mirroring in the callback.
        if (speech.IsEnemy)
        {
            var list = new List<string>();
            list.Add(flippedPortraitImageName);
            list.Add(portraitImageName);
            list.Add("placeholder_dialog");
            SpriteUtils.SetSprite(character, list, speech.BundleID, "LeadersBosses", (x) =>
            {
                // If the sprite applied is not the pre-flipped art, it is mirrored with FlipX;
                // pre-flipped art is shown unmirrored.
                if (character.GetCurrentSpriteDef().name != flippedPortraitImageName)
                {
                    character.FlipX = true;
                }
                else
                {
                    character.FlipX = false;
                }

                // Placement runs inside the callback because it reads the character's bounds,
                // which depend on the sprite actually applied.
                PositionAndResizeBubble(character, bubble, text, speech);
            });
        }
        else
        {
            // Non-enemy lines load the plain portrait, never mirror it, and place the bubble at
            // once.
            Managers.Sprite.LoadSprite(character, portraitImageName, speech.BundleID);
            character.FlipX = false;

            PositionAndResizeBubble(character, bubble, text, speech);
        }
    }

    /// <summary>
    /// Sets text margins and anchor per side, puts the bubble 0.1 beyond the portrait's outer edge,
    /// then sizes the text container and bubble to the measured text.
    /// </summary>
    private void PositionAndResizeBubble(tk2dSprite character, tk2dSlicedSprite bubble, TextMeshPro text,
        SpeechLine speech)
    {
        if (speech.IsEnemy)
        {
            // TMP margins are (left, top, right, bottom); the enemy branch mirrors the non-enemy
            // one, swapping which side gets 0.6.
            text.textContainer.margins = new Vector4(0.2f, 0.2f, 0.6f, 0.2f);
            bubble.anchor = tk2dBaseSprite.Anchor.LowerLeft;
            bubble.FlipX = true;
            // Example: center.y 0 and extents.y 2 give y = 0 + 1 - 1.1 = -0.1, which the clamp at
            // the end raises to 0.
            float x = character.GetBounds().center.x - character.GetBounds().extents.x - 0.1f;
            float y = character.GetBounds().center.y + character.GetBounds().extents.y * 0.5f - 1.1f;
            bubble.transform.localPosition = new Vector3(x, y, 0);
            text.textContainer.anchorPosition = TextContainerAnchors.BottomRight;
            text.ForceMeshUpdate();
        }
        else
        {
            text.textContainer.margins = new Vector4(0.6f, 0.2f, 0.2f, 0.2f);
            bubble.anchor = tk2dBaseSprite.Anchor.LowerLeft;
            bubble.FlipX = false;
            float x = character.GetBounds().center.x + character.GetBounds().extents.x + 0.1f;
            float y = character.GetBounds().center.y + character.GetBounds().extents.y * 0.5f - 1.1f;
            bubble.transform.localPosition = new Vector3(x, y, 0);
            text.textContainer.anchorPosition = TextContainerAnchors.BottomLeft;
            text.ForceMeshUpdate();
        }

        // Height starts as top plus bottom margin and adds each rendered line's height; the
        // ForceMeshUpdate above fills textInfo. Example: margins 0.2 + 0.2 and three lines of 0.5
        // give 1.9.
        float height = text.textContainer.margins.y + text.textContainer.margins.w;
        for(int i = 0; i < text.textInfo.lineCount; i++) {
            height += (text.textInfo.lineInfo[i].lineExtents.max.y - text.textInfo.lineInfo[i].lineExtents.min.y);
        }

        // The text container is never shorter than 1.6; the second ForceMeshUpdate re-lays the
        // text out at the new height.
        text.textContainer.height = Mathf.Max(1.6f, height);
        text.ForceMeshUpdate();

        // Bubble height is the text height times 100, at least 160: 1.9 gives 190, 1.2 gives 160.
        bubble.dimensions = new Vector2(bubble.dimensions.x, Mathf.Max(160, height * 100));
        float y1 = bubble.transform.localPosition.y;
        // Clamps the bubble's local y to no lower than 0.
        if (y1 < 0)
            bubble.transform.localPosition -= new Vector3(0, y1, 0);
    }

    /// <summary>
    /// Each run advances by one line. If both the current and next lines are null (empty list, or
    /// past the end), it exits without changes.
    /// </summary>
    public IEnumerator ShowNextSpeechLine()
    {
        // Null on the first run (index -1) and once the index has moved past the last line.
        SpeechLine currentLine = currentIndex >= 0 && currentIndex < speechLines.Count
            ? speechLines[currentIndex]
            : null;
        SpeechLine nextLine = currentIndex + 1 < speechLines.Count ? speechLines[currentIndex + 1] : null;

        if (currentLine == null && nextLine == null)
            yield break;

        // Touch stays off for the whole transition and returns only after currentIndex has moved.
        IsTouchEnabled = false;

        // Side choice for every role: enemy lines use the Right* objects, others the Left*
        // objects.
        tk2dSprite CurrentCharacter = currentLine == null ? null :
            currentLine.IsEnemy ? RightCharacter : LeftCharacter;
        tk2dSprite NextCharacter = nextLine == null ? null :
            nextLine.IsEnemy ? RightCharacter : LeftCharacter;

        tk2dSlicedSprite CurrentSpeechBubble = currentLine == null ? null :
            currentLine.IsEnemy ? RightSpeechBubble : LeftSpeechBubble;
        tk2dSlicedSprite NextSpeechBubble = nextLine == null ? null :
            nextLine.IsEnemy ? RightSpeechBubble : LeftSpeechBubble;

        TextMeshPro CurrentSpeechText = currentLine == null ? null :
            currentLine.IsEnemy ? RightSpeechText : LeftSpeechText;
        TextMeshPro NextSpeechText = nextLine == null ? null :
            nextLine.IsEnemy ? RightSpeechText : LeftSpeechText;
        if (currentLine != null)
        {
            // The speaker leaves when there is no next line or the next line has another picture
            // or side; the same picture on the same side stays.
            if (nextLine == null || currentLine.Picture != nextLine.Picture ||
                currentLine.IsEnemy != nextLine.IsEnemy)
            {
                // The first tween is relative (the true argument), nudging 0.75 toward the centre
                // in 0.1s. The second moves to the off-screen edge in 0.3s.
                float speakerOffscreenPosX = currentLine.IsEnemy ? OFFSCREEN_POS_X : -OFFSCREEN_POS_X;
                float speakerOvershootPosX = currentLine.IsEnemy ? -0.75f : 0.75f;
                new GoTweenChain().
                    append(new GoTween(
                        CurrentCharacter.transform,
                        0.1f,
                        new GoTweenConfig().
                            localPosition(
                                new Vector3(
                                    speakerOvershootPosX,
                                    0.0f,
                                    0.0f
                                ),
                                true
                            ).setEaseType(GoEaseType.QuadOut)
                    )
                    ).
                    append(new GoTween(
                        CurrentCharacter.transform,
                        0.3f,
                        new GoTweenConfig().
                            localPosition(
                                new Vector3(
                                    speakerOffscreenPosX,
                                    CurrentCharacter.transform.localPosition.y,
                                    CurrentCharacter.transform.localPosition.z
                                )
                            ).setEaseType(GoEaseType.QuadIn)
                    )
                    ).play();

                // Waits only 0.2s of the 0.4s exit, so the incoming speaker starts while the old
                // one is still leaving.
                yield return new WaitForSeconds(0.2f);
            }
        }

        if (nextLine != null)
        {
            // The bubble is activated and its text set before formatting, because
            // PositionAndResizeBubble measures this text.
            NextSpeechBubble.gameObject.SetActive(true);
            NextSpeechText.text = nextLine.Text;
            FormatCharacterAndSpeech(NextCharacter, NextSpeechBubble, NextSpeechText, nextLine);

            // Same test as for the exit: a new or changed speaker slides in, while an unchanged
            // speaker gets a scale pulse.
            if (currentLine == null || currentLine.Picture != nextLine.Picture ||
                currentLine.IsEnemy != nextLine.IsEnemy)
            {
                Managers.Audio.PlaySound(
                    Managers.Audio.RandomizeClip("Tutorial/cardbabies_tutorial_character_slide_in", 3));

                NextCharacter.gameObject.SetActive(true);
                string portraitImageName = nextLine.Picture.Substring(0, 1).ToLower() +
                                           nextLine.Picture.Substring(1) + "_dialog";

                // Target is half the portrait width plus 1 in from the anchor. Example: extents.x
                // 1.5 gives left target 2.5, overshoot 3.25, start -7; an enemy gets -2.5, -3.25
                // and 7.
                float speakerTargetPosX = nextLine.IsEnemy
                    ? -NextCharacter.GetBounds().extents.x - 1.0f
                    : NextCharacter.GetBounds().extents.x + 1.0f;

                float speakerOvershootPosX = nextLine.IsEnemy ? speakerTargetPosX - 0.75f : speakerTargetPosX + 0.75f;
                float speakerInitialPosX = nextLine.IsEnemy ? OFFSCREEN_POS_X : -OFFSCREEN_POS_X;
                // Snapping to the edge first makes the portrait always enter from off screen, even
                // if it was left visible.
                NextCharacter.transform.localPosition = new Vector3(speakerInitialPosX,
                    NextCharacter.transform.localPosition.y, NextCharacter.transform.localPosition.z);

                new GoTweenChain().
                    append(new GoTween(
                        NextCharacter.transform,
                        0.3f,
                        new GoTweenConfig().
                            localPosition(
                                new Vector3(
                                    speakerOvershootPosX,
                                    NextCharacter.transform.localPosition.y,
                                    NextCharacter.transform.localPosition.z
                                )
                            ).setEaseType(GoEaseType.QuadIn)
                    )
                    ).
                    append(new GoTween(
                        NextCharacter.transform,
                        0.1f,
                        new GoTweenConfig().
                            localPosition(
                                new Vector3(
                                    speakerTargetPosX,
                                    NextCharacter.transform.localPosition.y,
                                    NextCharacter.transform.localPosition.z
                                )
                            ).setEaseType(GoEaseType.QuadOut)
                    )
                    ).play();

                // 0.4s covers the full 0.3s + 0.1s slide-in.
                yield return new WaitForSeconds(0.4f);

                // The old bubble is hidden after the slide-in, and only when it is on the other
                // side; a same-side bubble was reused with the new text.
                if (CurrentSpeechBubble != null && CurrentSpeechBubble != NextSpeechBubble)
                    CurrentSpeechBubble.gameObject.SetActive(false);
            }
            else
            {
                // Pulse: scale to 1.15 in 0.1s, back to 1 in 0.15s, matched by the 0.25s wait.
                new GoTweenChain().
                    append(new GoTween(
                        NextCharacter.transform,
                        0.1f,
                        new GoTweenConfig().scale(1.15f).setEaseType(GoEaseType.QuadIn)
                    )
                    ).
                    append(new GoTween(
                        NextCharacter.transform,
                        0.15f,
                        new GoTweenConfig().scale(1).setEaseType(GoEaseType.QuadOut)
                    )
                    ).play();

                yield return new WaitForSeconds(0.25f);
            }
        }
        else
        {
            // With no next line, the dialogue ends after 0.2s. currentIndex still increments, so a
            // later run finds both lines null and exits.
            yield return new WaitForSeconds(0.2f);
            OnAction();
        }

        currentIndex++;

        IsTouchEnabled = true;
    }

    public void SkipAll()
    {
        OnAction();
    }

    public void setOnAction(System.Action callback)
    {
        _OnAction = callback;
    }

    /// <summary>
    /// Runs the setOnAction callback if one is set, then hides unless DontHideOnAction is true.
    /// </summary>
    public void OnAction()
    {
        if (_OnAction != null)
            _OnAction();

        if (DontHideOnAction == false)
            Hide();
    }
}
