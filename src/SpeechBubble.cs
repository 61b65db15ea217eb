/*
 * Sizes a sliced bubble sprite around wrapped text, places it beside a character sprite, and pops
 * it in and out. Init sets text and width, anchors the bubble near the character's upper left or
 * right edge depending on flipped, then measures the laid-out lines to set the height. Show and
 * Hide are coroutines that start scale tweens and wait about as long as they run; Hide deactivates
 * the bubble at the end. Start hides the bubble so it only appears through Show.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;

public class SpeechBubble : MonoBehaviour
{
    public tk2dSlicedSprite Bubble;
    public TMPro.TextMeshPro DialogText;
    tk2dSprite _character;
    bool _flipped;

    // Use this for initialization
    void Start()
    {
        Bubble.gameObject.SetActive( false );
    }

    public void Init( tk2dSprite character, string dialog, bool flipped, float width = 3.2f, float offsetX = 0.0f, float offsetY = 0.0f )
    {
        DialogText.text = dialog;

        DialogText.textContainer.width = width; // must be before updating bubble dims so we fit the text

        // The factor 100 converts text width into the sprite's dimension units: a width of 3.2
        // gives 320.
        Bubble.dimensions = new Vector2(width * 100.0f, Bubble.dimensions.y);

        if( flipped )
        {
            DialogText.textContainer.margins = new Vector4(0.15f, 0.15f, 0.15f, 0.55f);

            Bubble.anchor = tk2dSprite.Anchor.LowerLeft;
            Bubble.FlipX = true;

            // The offset is taken from the sprite's bounds scaled by lossyScale: left edge for x,
            // and centre plus half the extent for y, so three quarters of the way up. Example with
            // centre (0,1), extents (0.5,1), scale 1 and no extra offsets: xOffset -0.5, yOffset
            // 1.5.
            float xOffset = ( character.GetBounds().center.x - character.GetBounds().extents.x ) * character.transform.lossyScale.x - offsetX;
            float yOffset = ( character.GetBounds().center.y + ( character.GetBounds().extents.y * 0.5f ) ) * character.transform.lossyScale.y + offsetY;
            float zOffset = Bubble.transform.position.z;
            Bubble.transform.position = new Vector3( character.transform.position.x + xOffset, character.transform.position.y + yOffset, zOffset );

            DialogText.textContainer.anchorPosition = TMPro.TextContainerAnchors.BottomRight;
            // The mesh is rebuilt here so textInfo holds the lines for the new text and width
            // before the height is measured below.
            DialogText.ForceMeshUpdate();
        }
        else
        {
            DialogText.textContainer.margins = new Vector4(0.15f, 0.15f, 0.15f, 0.55f);

            Bubble.anchor = tk2dSprite.Anchor.LowerLeft;
            Bubble.FlipX = false;

            float xOffset = ( character.GetBounds().center.x + character.GetBounds().extents.x ) * character.transform.lossyScale.x + offsetX;
            float yOffset = ( character.GetBounds().center.y + ( character.GetBounds().extents.y * 0.5f ) ) * character.transform.lossyScale.y + offsetY;
            float zOffset = Bubble.transform.position.z;
            Bubble.transform.position = new Vector3( character.transform.position.x + xOffset, character.transform.position.y + yOffset, zOffset );

            DialogText.textContainer.anchorPosition = TMPro.TextContainerAnchors.BottomLeft;
            DialogText.ForceMeshUpdate();
        }

        // Height is the top and bottom margins (0.15 and 0.55) plus each line's vertical extent.
        // Two lines of 0.4 give 1.5, so the container gets the 1.6 minimum and the bubble 160.
        float h = DialogText.textContainer.margins.y + DialogText.textContainer.margins.w;
        for( int i = 0; i < DialogText.textInfo.lineCount; i++ )
        {
            h += DialogText.textInfo.lineInfo[i].lineExtents.max.y - DialogText.textInfo.lineInfo[i].lineExtents.min.y;
        }
        DialogText.textContainer.height = Mathf.Max( 1.60f, h );
        // A second rebuild lays the text out again inside the new container height.
        DialogText.ForceMeshUpdate();
        Bubble.dimensions = new Vector2( Bubble.dimensions.x, Mathf.Max(160.0f, h * 100.0f ) );
    }

    public IEnumerator Show()
    {
        Bubble.transform.localScale = Vector3.one * 0.5f;
        Bubble.gameObject.SetActive( true );

        GoTweenChain popInAnim = new GoTweenChain();
        GoTween popIn = new GoTween( Bubble.transform, 0.1f, new GoTweenConfig().scale( new Vector3( 1.1f, 1.1f, 1.1f ) ).setEaseType( GoEaseType.QuadIn ) );
        GoTween settle = new GoTween( Bubble.transform, 0.075f, new GoTweenConfig().scale( new Vector3( 1, 1, 1 ) ).setEaseType( GoEaseType.QuadOut ) );
        popInAnim.append( popIn ).append( settle );
        popInAnim.play();

        // Waiting 0.2 seconds, a little longer than the 0.175 seconds of tweens, lets a caller
        // that yields on Show resume after the bubble has settled.
        yield return new WaitForSeconds( 0.2f );
    }

    public IEnumerator Hide()
    {
        GoTweenChain popOutAnim = new GoTweenChain();
        GoTween scaleUp = new GoTween( Bubble.transform, 0.075f, new GoTweenConfig().scale( new Vector3( 1.1f, 1.1f, 1.1f ) ).setEaseType( GoEaseType.QuadOut ) );
        GoTween scaleDown = new GoTween( Bubble.transform, 0.1f, new GoTweenConfig().scale( new Vector3( 0.5f, 0.5f, 0.5f ) ).setEaseType( GoEaseType.QuadIn ) );
        popOutAnim.append( scaleUp ).append( scaleDown );
        popOutAnim.play();

        // The bubble is deactivated only after both tweens have had time to run; the extra 0.025
        // seconds makes the whole Hide take 0.2 seconds, like Show.
        yield return new WaitForSeconds( 0.175f );

        Bubble.gameObject.SetActive( false );

        yield return new WaitForSeconds( 0.025f );
    }
}
