/*
 * Holds an ID for one selectable reward and toggles its glow to show whether it is selected.
 */
using UnityEngine;

public class RewardChoice : MonoBehaviour
{
	public int ID { get; set; }
	[SerializeField]
	private GameObject selectionGlow;

	public void SetGlow(bool shouldGlow)
	{
		selectionGlow.SetActive(shouldGlow);
	}
}
