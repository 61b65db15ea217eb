/*
 * Plays a looping arrow animation that travels along a curved path from one highlighted object to
 * another, until a named tutorial action arrives. Show records both positions and the action name,
 * places the arrow at the start, builds and plays the first cycle, and subscribes to tutorial
 * action messages. Each cycle's completion handler builds and plays a fresh chain and stores it in
 * anim. OnTutorialAction and OnDestroy both remove the listener and destroy whatever chain anim
 * holds at that moment.
 */
using UnityEngine;
using LanviMex.Utils;

public class DragHintView : MonoBehaviour
{
	public Transform ArrowContainer;
	public tk2dSprite ArrowSprite;

	Vector3 startPos;
	Vector3 targetPos;
	string closeOnAction;

	GoTweenChain anim;

	public void Show( TutorialHighlightView dragObject, TutorialHighlightView destinationObject, string action )
	{
		// Both positions are local, and they are applied to ArrowContainer.localPosition, so the
		// path only lines up when the highlights and the arrow container share the same parent
		// space.
		startPos = dragObject.transform.localPosition;
		targetPos = destinationObject.transform.localPosition;
		closeOnAction = action;

		ScreenUtil.SetSortingLayer( ArrowContainer.gameObject, "TutorialMessage", true );
		ArrowContainer.localPosition = startPos;

		anim = dragHintAnim();
		anim.play();

		Messenger<LanviMex.Data.TutorialAction>.AddListener( "TUTORIAL_ACTION", OnTutorialAction );
	}
	
	void OnDestroy()
	{
		Messenger<LanviMex.Data.TutorialAction>.RemoveListener( "TUTORIAL_ACTION", OnTutorialAction );
		if( anim != null )
			anim.destroy();
	}

	private GoTweenChain dragHintAnim()
	{
		GoTweenChain _dragHint = new GoTweenChain();
		_dragHint.autoRemoveOnComplete = true;

		GoTweenFlow dragAnim = new GoTweenFlow();
		dragAnim.autoRemoveOnComplete = true;

		PositionPathTweenProperty dragProperty;
		float dragDistance = ( targetPos - startPos ).magnitude;
		float xDiff = targetPos.x - startPos.x;
		float yDiff = targetPos.y - startPos.y;

		float controlPointOffsetX;
		float controlPointOffsetY;
		// The control point sits halfway along the dominant axis and is pushed sideways on the
		// other axis by a quarter of the distance, at least 0.5, to bow the path. Example: start
		// (0,0), target (4,1): xDiff 4 wins, offsetX is 2, distance is about 4.12, so offsetY is
		// -1.03 because start.y is not above target.y, giving control point (2,-1.03).
		if(Mathf.Abs( xDiff ) > Mathf.Abs( yDiff ))
		{
			controlPointOffsetX = ( targetPos.x - startPos.x ) / 2;
			controlPointOffsetY = startPos.y > targetPos.y ? Mathf.Max( dragDistance * 0.25f, 0.5f ) : -Mathf.Max( dragDistance * 0.25f, 0.5f );
		}
		else
		{
			controlPointOffsetX = startPos.x > targetPos.x ? Mathf.Max( dragDistance * 0.25f, 0.5f ) : -Mathf.Max( dragDistance * 0.25f, 0.5f );
			controlPointOffsetY = ( targetPos.y - startPos.y ) / 2;
		}

		Vector3 controlPoint = new Vector3( startPos.x + controlPointOffsetX, startPos.y + controlPointOffsetY, startPos.z );
		Vector3[] dragArray = { startPos, controlPoint, targetPos };
		dragProperty = new PositionPathTweenProperty( new GoSpline(dragArray), false, true, GoLookAtType.NextPathNode );

		// The path takes 1 second; the scale rises to 1.2 over the first 0.3 seconds and returns
		// to 1.0 over the last 0.3 seconds, so one cycle is 1 second of motion, a 0.25 second fade
		// and a 0.5 second pause.
		dragAnim.insert( 0.0f, new GoTween( ArrowContainer, 1.0f, new GoTweenConfig().addTweenProperty( dragProperty ).setEaseType( GoEaseType.QuadInOut ) ) );
		dragAnim.insert( 0.0f, new GoTween( ArrowContainer, 0.3f, new GoTweenConfig().scale( 1.2f ).setEaseType( GoEaseType.QuadIn ) ) );
		dragAnim.insert( 0.7f, new GoTween( ArrowContainer, 0.3f, new GoTweenConfig().scale( 1.0f ).setEaseType( GoEaseType.QuadOut ) ) );

		GoTween fadeOut = new GoTween( ArrowSprite, 0.25f, new GoTweenConfig().colorProp( "color", Color.clear ) );
		_dragHint.append( dragAnim ).append( fadeOut ).appendDelay( 0.5f );

		// The previous cycle left the sprite faded to clear and the container at the target, so
		// each new cycle restores the colour and start position first.
		_dragHint.setOnBeginHandler(delegate(AbstractGoTween x) {
			ArrowSprite.color = Color.white;
			ArrowContainer.localPosition = startPos;
		});

		_dragHint.setOnCompleteHandler( delegate( AbstractGoTween x )
		{
			anim = dragHintAnim();
			anim.play();
		} );

		return _dragHint;
	}

	void OnTutorialAction(LanviMex.Data.TutorialAction action)
	{
		// Only an action whose Name equals the one given to Show closes the hint.
		if( action.Name == closeOnAction )
		{
			Messenger<LanviMex.Data.TutorialAction>.RemoveListener( "TUTORIAL_ACTION", OnTutorialAction );
			anim.destroy();
			gameObject.SetActive( false );
			Destroy( gameObject );
		}
	}
}
