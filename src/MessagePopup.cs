/*
 * Shows a plain text message in a frame with a clear background and no sounds. The frame is sized
 * in its own units and the text box at one hundredth of that, so a width of 600 gives 6. With
 * resizeToFit, the text height becomes the top and bottom margins plus the height of each line,
 * and the frame height is set to that sum times 100.
 */
using UnityEngine;
using TMPro;

public class MessagePopup : Popup
{
    public tk2dSlicedSprite Frame;
    public TextMeshPro Message;

    public MessagePopup Init(
        string msg,
        float verticalOffset = 0f,
        float width = 600f,
        float height = 208f,
        bool resizeToFit = false)
    {
        base.Init();

        Background = Color.clear;

        ShowSound = string.Empty;
        HideSound = string.Empty;

        Message.text = msg;

        Frame.transform.localPosition = new Vector3(0f, verticalOffset, 0f);
        Frame.dimensions = new Vector2(width, height);
        Message.textContainer.width = width / 100f;
        Message.textContainer.height = height / 100f;

        if (resizeToFit)
        {
            // The mesh is rebuilt so line info matches the new text and width before the lines are
            // measured, and rebuilt again after the height changes.
            Message.ForceMeshUpdate();
            float padding = Message.textContainer.margins.y + Message.textContainer.margins.w;
            float sum = padding;
            for (int i = 0; i < Message.textInfo.lineCount; i ++)
            {
                sum += (Message.textInfo.lineInfo[i].lineExtents.max.y - Message.textInfo.lineInfo[i].lineExtents.min.y);
            }
            Message.textContainer.height = sum;
            Message.ForceMeshUpdate();

            Frame.dimensions = new Vector2(width, sum * 100f);
        }

        return this;
    }
}
