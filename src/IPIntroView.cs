/*
 * Pops up a logo and island image chosen by a key, then shrinks them away after a delay and
 * reports to the tutorial. Show scales from half size to 1.1 and back to 1 with a sound, then
 * schedules Close after duration seconds. Close reverses the pop and, once it finishes, triggers
 * "IPIntroShown" and hides the object.
 */
using UnityEngine;
using LanviMex.Utils;

public class IPIntroView : MonoBehaviour
{
	public tk2dSprite Logo;
	public tk2dSprite Island;

	void Awake()
	{
		transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		gameObject.SetActive( false );
	}

	public void SetIP( string IP )
	{
		// The key is spliced into sprite names: a key of "x" selects "title_x_lg" and "family_x".
		Logo.SetSprite( "title_" + IP + "_lg" );
		Island.SetSprite( "family_" + IP );
	}

	public void Show(float duration = 3.0f)
	{
		transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		gameObject.SetActive( true );

		ScreenUtil.SetSortingLayer( gameObject, "TutorialMessage", true );

		GoTweenChain popInAnim = new GoTweenChain();
		Managers.Audio.PlaySound( "Tutorial/cardbabies_reveal_enemy_appear", false );
		popInAnim.autoRemoveOnComplete = true;

		popInAnim.append( new GoTween( transform, 0.1f, new GoTweenConfig().scale( new Vector3( 1.1f, 1.1f, 1.1f ) ).setEaseType( GoEaseType.QuadIn ) ) );
		popInAnim.append( new GoTween( transform, 0.075f, new GoTweenConfig().scale( new Vector3( 1.0f, 1.0f, 1.0f ) ).setEaseType( GoEaseType.QuadOut ) ) );
		popInAnim.play();

		// Invoke looks Close up by its name string, so renaming the method would stop the timer
		// without a compile error.
		Invoke( "Close", duration );
	}

	public void Close()
	{
		GoTweenChain popOutAnim = new GoTweenChain();
		popOutAnim.autoRemoveOnComplete = true;

		// The tutorial event fires only after the 0.175 second pop-out finishes, not when Close is
		// called.
		popOutAnim.setOnCompleteHandler( delegate(AbstractGoTween a)
		{
			Managers.Tutorial.EventTriggered( "IPIntroShown", null );
			gameObject.SetActive( false );
		} );

		popOutAnim.append( new GoTween( transform, 0.075f, new GoTweenConfig().scale( new Vector3( 1.1f, 1.1f, 1.1f ) ).setEaseType( GoEaseType.QuadOut ) ) );
		popOutAnim.append( new GoTween( transform, 0.1f, new GoTweenConfig().scale( new Vector3( 0.5f, 0.5f, 0.5f ) ).setEaseType( GoEaseType.QuadIn ) ) );
		popOutAnim.play();
	}
}
