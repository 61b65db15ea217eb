using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets sprites by name. A tk2d sprite in bundle 0 takes the name from its own collection; for
/// another bundle, the bundle's sprite collections (sprite sheets) are loaded through
/// Managers.Assets and kept until unloaded. UI images take Unity sprites from Resources or a
/// bundle.
/// </summary>
[AddComponentMenu("Tyrant/Managers/Sprite Manager")]
public class SpriteManager : GameManager
{
	/// <summary>
	/// Folder under Resources that holds the UI sprites.
	/// </summary>
	private const string UI_SPRITE_PATH = "Sprites/";

	private readonly Dictionary<int, List<tk2dSpriteCollectionData>> _sheets = new Dictionary<int, List<tk2dSpriteCollectionData>>();
	private readonly Dictionary<string, Sprite> _uiSprites = new Dictionary<string, Sprite>();

	public override void Startup()
	{
		_status = TManagerStatus.Started;
	}

	public override void Shutdown()
	{
		_sheets.Clear();
		_uiSprites.Clear();
		_status = TManagerStatus.Shutdown;
	}

	#region tk2d sprites

	/// <summary>
	/// Shows the named sprite on a tk2d sprite, at once for bundle 0 and once the bundle has
	/// loaded otherwise. A name no collection knows leaves the sprite as it was.
	/// </summary>
	public void LoadSprite<T>(T sprite, string spriteName, int bundleID = 0) where T : tk2dBaseSprite
	{
		tk2dBaseSprite target = sprite;
		if (target == null || string.IsNullOrEmpty(spriteName))
		{
			return;
		}

		// Recorded so a bundle load still pending for this sprite does not overwrite this request.
		target.bundleID = bundleID;
		target.spriteName = spriteName;

		if (bundleID == 0)
		{
			SetFromOwnCollection(target, spriteName);
			return;
		}

		StartCoroutine(LoadFromBundle(target, spriteName, bundleID));
	}

	/// <summary>
	/// As LoadSprite, as a routine that ends once the sprite is set.
	/// </summary>
	public IEnumerator LoadSpriteRoutine<T>(T sprite, string spriteName, int bundleID = 0) where T : tk2dBaseSprite
	{
		tk2dBaseSprite target = sprite;
		if (target == null || string.IsNullOrEmpty(spriteName))
		{
			yield break;
		}

		target.bundleID = bundleID;
		target.spriteName = spriteName;

		if (bundleID == 0)
		{
			SetFromOwnCollection(target, spriteName);
			yield break;
		}

		yield return LoadFromBundle(target, spriteName, bundleID);
	}

	private IEnumerator LoadFromBundle(tk2dBaseSprite sprite, string spriteName, int bundleID)
	{
		List<tk2dSpriteCollectionData> sheets;
		if (!_sheets.TryGetValue(bundleID, out sheets))
		{
			tk2dSpriteCollectionData[] loaded = null;
			yield return Managers.Assets.LoadAllAssets<tk2dSpriteCollectionData>(bundleID, x => loaded = x);
			sheets = new List<tk2dSpriteCollectionData>();
			if (loaded != null)
			{
				sheets.AddRange(loaded);
				// A failed load is not kept, so the next request tries again.
				_sheets[bundleID] = sheets;
			}
		}

		// The sprite is gone, or a newer request has replaced this one.
		if (sprite == null || sprite.bundleID != bundleID || sprite.spriteName != spriteName)
		{
			yield break;
		}

		tk2dSpriteCollectionData sheet = sheets.Find(x => x != null && x.GetSpriteIdByName(spriteName, -1) != -1);
		if (sheet != null)
		{
			sprite.SetSprite(sheet, spriteName);
		}
		else
		{
			SetFromOwnCollection(sprite, spriteName);
		}
	}

	private static void SetFromOwnCollection(tk2dBaseSprite sprite, string spriteName)
	{
		if (sprite.Collection.GetSpriteIdByName(spriteName, -1) != -1)
		{
			sprite.SetSprite(spriteName);
		}
	}

	/// <summary>
	/// Drops the loaded sprite sheet of this name, so its memory can be freed; it is loaded again
	/// when next needed.
	/// </summary>
	public void UnloadSpriteSheet(string sheetName)
	{
		List<int> changed = new List<int>();
		foreach (KeyValuePair<int, List<tk2dSpriteCollectionData>> bundle in _sheets)
		{
			if (bundle.Value.RemoveAll(x => x == null || x.name == sheetName) > 0)
			{
				changed.Add(bundle.Key);
			}
		}
		// The bundle's sheets are read again in full on the next request.
		foreach (int bundleID in changed)
		{
			_sheets.Remove(bundleID);
		}
	}
	#endregion

	#region UI sprites

	/// <summary>
	/// The UI sprite of this name from Resources, or null when there is none.
	/// </summary>
	public Sprite getSpriteByName(string spriteName)
	{
		if (string.IsNullOrEmpty(spriteName))
		{
			return null;
		}

		Sprite sprite;
		if (!_uiSprites.TryGetValue(spriteName, out sprite) || sprite == null)
		{
			sprite = Resources.Load<Sprite>(UI_SPRITE_PATH + spriteName);
			if (sprite != null)
			{
				_uiSprites[spriteName] = sprite;
			}
		}
		return sprite;
	}

	/// <summary>
	/// Shows the placeholder at once, then the named sprite from the bundle once it has loaded
	/// (from Resources for bundle 0). The callback runs when the image is final.
	/// </summary>
	public void LoadSpriteFromBundle(Image image, string spriteName, int bundleID, string placeholderName, Action<Image> callback = null)
	{
		if (image == null)
		{
			return;
		}

		Sprite placeholder = getSpriteByName(placeholderName);
		if (placeholder != null)
		{
			image.sprite = placeholder;
		}

		if (bundleID == 0 || string.IsNullOrEmpty(spriteName))
		{
			Sprite sprite = getSpriteByName(spriteName);
			if (sprite != null)
			{
				image.sprite = sprite;
			}
			if (callback != null)
			{
				callback(image);
			}
			return;
		}

		Managers.Assets.LoadAsset<Sprite>(spriteName, bundleID, (name, sprite) => {
			if (image == null)
			{
				return;
			}
			if (sprite != null)
			{
				image.sprite = sprite;
			}
			if (callback != null)
			{
				callback(image);
			}
		});
	}
	#endregion
}
