/*
 * Shows this indicator while the network is reported slow and hides it once it is normal again,
 * starting hidden.
 */
using UnityEngine;
using LanviMex;

public class NetworkStatusView : MonoBehaviour
{
	void Start()
	{
		// Listeners stay attached while the object is inactive, so NETWORK_SLOW can show it again.
		Messenger.AddListener("NETWORK_SLOW", OnNetworkSlow);
		Messenger.AddListener("NETWORK_NORMAL", OnNetworkNormal);

		OnNetworkNormal();
	}

	void OnDestroy()
	{
		Messenger.RemoveListener("NETWORK_SLOW", OnNetworkSlow);
		Messenger.RemoveListener("NETWORK_NORMAL", OnNetworkNormal);
	}
 
    void OnNetworkSlow()
	{
		gameObject.SetActive(true);
    }

	void OnNetworkNormal()
	{
		gameObject.SetActive(false);
	}
}
