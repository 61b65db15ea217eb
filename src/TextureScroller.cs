/*
 * Scrolls the renderer's main texture every frame at speeds set in the inspector.
 */
using UnityEngine;

[AddComponentMenu("Effects/Scripts/TextureScroller")]
public class TextureScroller : MonoBehaviour
{
	private float _xOffset = 0;
	private float _yOffset = 0;
	
	public float horScrolling = 0.5f;
	public float vertScrolling = 0.5f;
	
	void Start(){
		
	}
	
	/// <summary>
	/// Speeds are divided by 10, so 0.5 moves the texture 0.05 units per second; the offsets keep
	/// growing and never wrap.
	/// </summary>
	void Update ()
	{
		_xOffset += Time.deltaTime * horScrolling / 10.0f;
		_yOffset += Time.deltaTime * vertScrolling / 10.0f;

		GetComponent<Renderer>().material.mainTextureOffset = new Vector2(_xOffset, _yOffset);
	}
}
