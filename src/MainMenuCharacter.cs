using UnityEngine;

/// <summary>
/// A character standing on the home screen, loaded from its asset bundle. The second character
/// faces the other way.
/// </summary>
public class MainMenuCharacter : MonoBehaviour
{
    public AssetPrefab Character;

    public void Init(string characterName, int bundleID, bool flipped)
    {
        Character.LoadAsset(characterName, bundleID);
        Vector3 s = Character.transform.localScale;
        Character.transform.localScale = new Vector3(flipped ? -Mathf.Abs(s.x) : Mathf.Abs(s.x), s.y, s.z);
    }
}
