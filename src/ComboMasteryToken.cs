using UnityEngine;
using LanviMex.Data;

/// <summary>
/// A combo mastery token: the picture of the combo card the token masters.
/// </summary>
public class ComboMasteryToken : MonoBehaviour
{
    public tk2dSprite Picture;

    public Card model { get; private set; }

    public void initialize(Card card)
    {
        model = card;
        Managers.Sprite.LoadSprite(Picture, model.Picture, model.BundleID);
    }
}
