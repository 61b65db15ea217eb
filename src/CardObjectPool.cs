using UnityEngine;

/// <summary>
/// Keeps the combat board's card views for reuse, so cards drawn during a battle are not built
/// again each time. Handed-out cards are active; returned ones are parked inactive until asked for
/// again.
/// </summary>
public class CardObjectPool : MonoBehaviour
{
    /// <summary>
    /// Cards built up front when the board opens.
    /// </summary>
    public int InitialSize = 10;

    private GameObjectPool _pool;

    void Awake()
    {
        _pool = ScriptableObject.CreateInstance<GameObjectPool>();
        _pool.Initialize(InitialSize, delegate {
            return CardViewFull.instantiateCard();
        });
    }

    void OnDestroy()
    {
        // Only idle cards belong to the pool here; cards still on the board go with the board.
        if (_pool != null)
        {
            _pool.Clear();
        }
    }

    /// <summary>
    /// An idle card when there is one, otherwise a newly built card. The caller initializes it.
    /// </summary>
    public GameObject GetAvailableCard()
    {
        return _pool.Get();
    }

    /// <summary>
    /// The card is detached from the board and hidden until the next GetAvailableCard.
    /// </summary>
    public void ReturnCard(GameObject card)
    {
        _pool.Put(card);
    }
}
