/*
 * Shows a card fragment. Its frame sprites are chosen by the card's rarity, and its picture loads
 * from the card's bundle. The color property tints every sprite under the overlay.
 */
using UnityEngine;
using LanviMex.Data;
using LanviMex.Utils;

public class CardFragment : MonoBehaviour
{
	public tk2dSprite Picture;
	public tk2dSprite FrameBack;
	public tk2dSlicedSprite FrameFront;
	public GameObject Overlay;
	
	private tk2dSpriteCollectionData placeholderCollection;
	private int placeholderSprite;
	
	private Color _color = Color.clear;
	
	public Card model { get; private set; }
	
	public Color color
	{
		get { return _color; }
		set
		{
			_color = value;
			updateColor();
		}
	}
	
	public void initialize(Card card)
	{
		model = card;
		SpriteUtils.SetSprite(FrameBack, "icon_cardFragBk_00" + model.Rarity, "icon_cardFragBk_003");
		SpriteUtils.SetSprite(FrameFront, "icon_cardFragFrnt_00" + model.Rarity, "icon_cardFragFrnt_003");
		
		// The first call captures the prefab's picture as a placeholder. Later calls put it back
		// at scale 1 before loading, so a reused fragment does not show the previous card.
		if (placeholderCollection == null)
		{
			placeholderCollection = Picture.Collection;
			placeholderSprite = Picture.spriteId;
		}
		else
		{
			Picture.SetSprite(placeholderCollection, placeholderSprite);
			Picture.transform.localScale = Vector3.one;
		}
		
		Managers.Sprite.LoadSprite(Picture, model.Picture, model.BundleID);
		
        // Cards with a bundle ID above zero are scaled up 1.56 times. The rest stay at scale 1.
        if (model.BundleID > 0)
		{
			Picture.transform.localScale = 1.56f * Vector3.one;
		}
		else //character
		{
			Picture.transform.localScale = Vector3.one;
		}
	}
	
	
	private void updateColor()
	{
		// Passing true includes inactive children, so hidden overlay sprites get the tint as well.
		foreach (tk2dSprite s in Overlay.transform.GetComponentsInChildren<tk2dSprite>(true))
		{
			s.color = color;
		}
	}
}
