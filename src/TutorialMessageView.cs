/*
 * Shows one tutorial message at a time as a speaker on an island with a speech bubble, pinned to
 * the lower left or lower right corner. Start points both corner anchors at the camera carrying a
 * tk2dCamera and pulls side anchors inward by the screen offset. ShowMessage picks the speaker
 * sprite, after which RepositionMessageElementsAfterSpriteLoaded sizes the text and bubble, places
 * the island and plays the entrance. HideMessage is a coroutine that plays the exit and then
 * clears Message and IsVisible.
 */
using TMPro;
using UnityEngine;
using LanviMex.Data;
using LanviMex.Utils;
using System;
using System.Collections;
using System.Collections.Generic;

public class TutorialMessageView : MonoBehaviour
{
    /// <summary>
    /// Local x distance from a corner anchor, used for offscreen starts and exits and negated on
    /// the left side.
    /// </summary>
    private const float OFFSCREEN_POS_X = 7.0f;

    public Transform Island;
    public TextMeshPro Text;
    public tk2dSprite Land;
    public tk2dSlicedSprite Bubble;
    public tk2dSprite Speaker;

    public tk2dCameraAnchor LowerLeftCameraAnchor;
    public tk2dCameraAnchor LowerRightCameraAnchor;

    /// <summary>
    /// Null until ShowMessage and again after a hide finishes; layout and HideMessage read it, so a
    /// message must be shown before it is hidden.
    /// </summary>
    public TutorialMessage Message { get; private set; }
    public bool IsVisible { get; private set; }

    private bool isTransitioningOut;

    /// <summary>
    /// Keeps the side offset from being added to the anchors more than once.
    /// </summary>
    private bool cameraAnchorOffsetAdjusted;

    private void Start() {
        // HACK: alright, so basically, the original Unity3D gameplay camera is not DontDestroyOnLoad
        // so the LoadingRoom, which is DontDestroyOnLoad, has its own camera set to camera.main. However,
        // the SponsorLogoAnimation scene does not have a camera, so the camera ends up being disabled until
        // the original Unity3D camera inits and sets itself as camera.main
        //
        // since the TutorialMessageView is one of the first things that gets initialized after the camera and can
        // cause an error, we're gonna cheat a little here and make sure the camera is right before setting anything
        // on the TutorialMessageView
        Camera cameraToUse = null;
        // The first camera with a tk2dCamera is used; if none is found, the anchors keep their
        // configured camera.
        foreach (Camera cam in Camera.allCameras) {
            if (cam.GetComponent<tk2dCamera>() != null) {
                cameraToUse = cam;
                break;
            }
        }

        if (cameraToUse != null) {
            LowerLeftCameraAnchor.AnchorCamera = cameraToUse;
            LowerLeftCameraAnchor.ForceUpdateTransform();

            LowerRightCameraAnchor.AnchorCamera = cameraToUse;
            LowerRightCameraAnchor.ForceUpdateTransform();
        }
        // END HACK

        Message = null;
        IsVisible = false;
        isTransitioningOut = false;

        // Left-side anchors move right and right-side anchors move left, pulling both edges
        // inward: an offset of 40 adds (40, 0) to a lower-left anchor and (-40, 0) to an
        // upper-right one. Center-column anchors are untouched, and inactive children are included
        // in the search.
        if (!cameraAnchorOffsetAdjusted && Managers.Screen.CameraAnchorOffset != 0) {
            foreach (tk2dCameraAnchor wayPoint in transform.GetComponentsInChildren<tk2dCameraAnchor>(true)) {
                if (wayPoint.AnchorPoint == tk2dBaseSprite.Anchor.LowerLeft || wayPoint.AnchorPoint == tk2dBaseSprite.Anchor.MiddleLeft || wayPoint.AnchorPoint == tk2dBaseSprite.Anchor.UpperLeft) {
                    wayPoint.AnchorOffsetPixels += new Vector2(Managers.Screen.CameraAnchorOffset, 0);
                }
                else if (wayPoint.AnchorPoint == tk2dBaseSprite.Anchor.LowerRight || wayPoint.AnchorPoint == tk2dBaseSprite.Anchor.MiddleRight || wayPoint.AnchorPoint == tk2dBaseSprite.Anchor.UpperRight) {
                    wayPoint.AnchorOffsetPixels += new Vector2(-Managers.Screen.CameraAnchorOffset, 0);
                }
            }

            cameraAnchorOffsetAdjusted = true;
        }
    }

    public void ShowMessage(TutorialMessage message, Action callback = null) {
        ScreenUtil.SetSortingLayer(gameObject, "TutorialMessage", true);

        Message = message;
        // IsVisible turns true at once, before the sprite and layout are ready.
        IsVisible = true;

        Land.GetComponent<MeshRenderer>().enabled = Message.ShowIsland;

        Text.text = Managers.Tutorial.FormattedMessage(Message.Text);

        // Character must be non-empty because of Substring(0, 1); Bob becomes bob_dialog, with
        // bob_dialog_flipped as the mirrored art.
        string spriteName = Message.Character.Substring(0, 1).ToLower() +  Message.Character.Substring(1) + "_dialog";
        string flippedSpriteName = spriteName + "_flipped";

        // The right side tries the flipped art first, then the plain art, then the placeholder.
        if (Message.Position == "right") {
            List<string> spriteFallbacks = new List<string>();
            spriteFallbacks.Add(flippedSpriteName);
            spriteFallbacks.Add(spriteName);
            spriteFallbacks.Add("placeholder_dialog");

            // With a positive BundleID, layout runs in the callback passed to SetSprite; otherwise
            // it runs straight after the sprite is set.
            if (Message.BundleID > 0) {
                SpriteUtils.SetSprite(Speaker, spriteFallbacks, Message.BundleID, "LeadersBosses", (tk2dBaseSprite sprite) => {
                    RepositionMessageElementsAfterSpriteLoaded(message, callback);
                });
            }
            else {
                SpriteUtils.SetSprite(Speaker, spriteFallbacks);
                RepositionMessageElementsAfterSpriteLoaded(message, callback);
            }

            // When the flipped art wasn't picked, the chosen sprite is mirrored instead; the left
            // side never mirrors.
            if (Speaker.GetCurrentSpriteDef().name != flippedSpriteName)
                Speaker.FlipX = true;
            else
                Speaker.FlipX = false;
        }
        else {
            List<string> spriteFallbacks = new List<string>();
            spriteFallbacks.Add(spriteName);
            spriteFallbacks.Add("placeholder_dialog");

            if (Message.BundleID > 0) {
                SpriteUtils.SetSprite(Speaker, spriteFallbacks, Message.BundleID, "LeadersBosses", (tk2dBaseSprite sprite) => {
                    RepositionMessageElementsAfterSpriteLoaded(message, callback);
                });
            }
            else {
                SpriteUtils.SetSprite(Speaker, spriteFallbacks);
                RepositionMessageElementsAfterSpriteLoaded(message, callback);
            }

            Speaker.FlipX = false;
        }
    }

    /// <summary>
    /// Side, transitions, delay and bubble offset come from Message, while OffsetX and OffsetY come
    /// from the parameter, so both must be the same message.
    /// </summary>
    private void RepositionMessageElementsAfterSpriteLoaded(TutorialMessage message, Action callback = null) {
        float speakerOvershootPosX = 0;
        float speakerPosX = 0;
        float speakerStartPosX = 0;

        float speakerPosY = message.OffsetY;

        float speechBubblePosX;
        float speechBubblePosY;

        switch (Message.Position) {
            case "right":
                // Margins run left, top, right, bottom; the wide 0.6 margin is on the right here
                // and on the left in the other branch.
                Text.textContainer.margins = new Vector4(0.2f, 0.2f, 0.6f, 0.2f);
                Island.transform.SetParent(LowerRightCameraAnchor.transform);

                // The rest x keeps the speaker's half-width inside the right edge plus OffsetX,
                // and the overshoot is 0.75 further in: half-width 1.2 and OffsetX 0.3 give -1.5
                // and -2.25.
                speakerPosX = -Speaker.GetBounds().extents.x - message.OffsetX;
                speakerOvershootPosX = speakerPosX - 0.75f;
                speakerStartPosX = Message.TransitionIn == "enterFromOffscreen" ? OFFSCREEN_POS_X : speakerPosX;

                Island.transform.localPosition = new Vector3(speakerStartPosX, speakerPosY, 0);

                // bubble calcs
                Bubble.anchor = tk2dBaseSprite.Anchor.LowerLeft;
                Bubble.FlipX = true;

                // The bubble starts 0.1 past the speaker's left bounds edge, with y at the center
                // plus a quarter of the speaker's height, minus 1.1, plus SpeechBubbleOffsetY.
                speechBubblePosX = Speaker.GetBounds().center.x - Speaker.GetBounds().extents.x - 0.1f;
                speechBubblePosY = Speaker.GetBounds().center.y + Speaker.GetBounds().extents.y * 0.5f - 1.1f;
                speechBubblePosY = speechBubblePosY + (float)Message.SpeechBubbleOffsetY;
                Bubble.transform.localPosition = new Vector3(speechBubblePosX, speechBubblePosY, 0f);

                Text.textContainer.anchorPosition = TextContainerAnchors.BottomRight;
                Text.ForceMeshUpdate();
            break;

            default:
                Text.textContainer.margins = new Vector4(0.6f, 0.2f, 0.2f, 0.2f);
                Island.transform.SetParent(LowerLeftCameraAnchor.transform);

                speakerPosX = Speaker.GetBounds().extents.x + message.OffsetX;
                speakerOvershootPosX = speakerPosX + 0.75f;
                speakerStartPosX = Message.TransitionIn == "enterFromOffscreen" ? -OFFSCREEN_POS_X : speakerPosX;

                Island.transform.localPosition = new Vector3(speakerStartPosX, speakerPosY, 0);

                // bubble calcs
                Bubble.anchor = tk2dBaseSprite.Anchor.LowerLeft;
                Bubble.FlipX = false;

                speechBubblePosX = Speaker.GetBounds().center.x + Speaker.GetBounds().extents.x + 0.1f;
                speechBubblePosY = Speaker.GetBounds().center.y + Speaker.GetBounds().extents.y * 0.5f - 1.1f;
                speechBubblePosY = speechBubblePosY + (float)Message.SpeechBubbleOffsetY;
                Bubble.transform.localPosition = new Vector3(speechBubblePosX, speechBubblePosY, 0f);

                Text.textContainer.anchorPosition = TextContainerAnchors.BottomLeft;
                Text.ForceMeshUpdate();
            break;
        }

        float containerHeight = Text.textContainer.margins.y + Text.textContainer.margins.w;

        for (int i = 0; i < Text.textInfo.lineCount ; ++i) {
            containerHeight += (Text.textInfo.lineInfo[i].lineExtents.max.y - Text.textInfo.lineInfo[i].lineExtents.min.y);
        }

        // The box is at least 1.6 tall and is rebuilt at its new height.
        Text.textContainer.height = Mathf.Max(1.6f, containerHeight);
        Text.ForceMeshUpdate();

        // Bubble height uses 100 per text unit with a floor of 160, so 1.9 gives 190.
        Bubble.dimensions = new Vector2(Bubble.dimensions.x, Mathf.Max(160f, containerHeight * 100f));

        // A bubble below the origin is raised to y 0: a speaker center of 0 and half-size (1.2, 2)
        // put it at 0 + 1 - 1.1 = -0.1, which becomes 0.
        float bubbleY = Bubble.transform.localPosition.y;
        if (bubbleY < 0) {
            Bubble.transform.localPosition -= new Vector3(0, bubbleY, 0);
        }

        // The caller's callback fires only when the whole chain, including any delay, has
        // finished.
        GoTweenChain transitionInAnim = new GoTweenChain();
        transitionInAnim.autoRemoveOnComplete = true;
        transitionInAnim.setOnCompleteHandler((AbstractGoTween a) => {
            if (callback != null) {
                callback();
            }
        });

        if (Message.Delay > 0) {
            transitionInAnim.appendDelay(Message.Delay);
        }

        switch (Message.TransitionIn) {
            case "enterFromOffscreen":
                // The slide-in sound waits for the same Delay as the chain, so it lines up with
                // the movement.
                if (Message.Delay > 0) {
                    StartCoroutine(Managers.Audio.PlaySoundWithDelay(Managers.Audio.RandomizeClip("Tutorial/cardbabies_tutorial_character_slide_in", 3), false, Message.Delay));
                }
                else {
                    Managers.Audio.PlaySound(Managers.Audio.RandomizeClip("Tutorial/cardbabies_tutorial_character_slide_in", 3));
                }

                // Slides to the overshoot point in 0.3 s, then settles at rest in 0.1 s; y and z
                // are read now, as set by the layout above.
                transitionInAnim.append(new GoTween(
                    Island.transform,
                    0.3f,
                    new GoTweenConfig()
                        .localPosition(new Vector3(speakerOvershootPosX, Island.transform.localPosition.y, Island.transform.localPosition.z), false)
                        .setEaseType(GoEaseType.BackOut)
                ));
                transitionInAnim.append(new GoTween(
                    Island.transform,
                    0.10f,
                    new GoTweenConfig()
                        .localPosition(new Vector3(speakerPosX, Island.transform.localPosition.y, Island.transform.localPosition.z), false)
                        .setEaseType(GoEaseType.QuadIn)
                ));
            break;

            // Other entrances keep the island still and pulse the speaker to scale 1.15 and back
            // to 1 over 0.25 s.
            default:
                transitionInAnim.append(new GoTween(
                    Speaker.transform,
                    0.1f,
                    new GoTweenConfig()
                        .scale(1.15f, false)
                        .setEaseType(GoEaseType.BackOut)
                ));
                transitionInAnim.append(new GoTween(
                    Speaker.transform,
                    0.15f,
                    new GoTweenConfig()
                        .scale(1f, false)
                        .setEaseType(GoEaseType.QuadIn)
                ));
            break;
        }

        transitionInAnim.play();
    }

    /// <summary>
    /// Must run as a coroutine; a call made while an exit is running returns without invoking its
    /// callback.
    /// </summary>
    public IEnumerator HideMessage(Action callback = null) {
        if (isTransitioningOut) {
            yield break;
        }
        isTransitioningOut = true;

        // Both values are mirrored by side: on the right the exit ends at +7 and the first step
        // uses -0.75.
        float speakerOffscreenPosX = Message.Position == "right" ? OFFSCREEN_POS_X : -OFFSCREEN_POS_X;
        float speakerOvershootPosX = Message.Position == "right" ? -0.75f : 0.75f;

        switch (Message.TransitionOut) {
            case "moveOffscreen":
                GoTweenChain transitionOutAnim = new GoTweenChain();
                transitionOutAnim.autoRemoveOnComplete = true;
                transitionOutAnim.setOnCompleteHandler((AbstractGoTween a) => {
                    if (callback != null) {
                        callback();
                    }
                });

                transitionOutAnim.append(new GoTween(
                    Island.transform,
                    0.10f,
                    new GoTweenConfig()
                        .localPosition(new Vector3(speakerOvershootPosX, 0, 0), true)
                        .setEaseType(GoEaseType.QuadIn)
                ));
                transitionOutAnim.append(new GoTween(
                    Island.transform,
                    0.3f,
                    new GoTweenConfig()
                        .localPosition(new Vector3(speakerOffscreenPosX, Island.transform.localPosition.y, Island.transform.localPosition.z), false)
                        .setEaseType(GoEaseType.BackOut)
                ));
                transitionOutAnim.play();

                // Waits 0.4 s, the 0.1 + 0.3 s of both tweens, before clearing state.
                yield return new WaitForSeconds(0.4f);
            break;

            case "hide":
                Island.transform.localPosition = new Vector3(speakerOffscreenPosX, 0, 0);

                if (callback != null) {
                    callback();
                }
            break;

            default:
                if (callback != null) {
                    callback();
                }
            break;
        }

        // For hide and other exits, the callback has already run while Message was still set.
        Message = null;
        IsVisible = false;
        isTransitioningOut = false;

        yield return null;
    }
}
