/*
 * Base for the manager components. It tracks lifecycle status and shares one static service client
 * across every subclass, created by the first PreInit call. Each instance listens for
 * "CREDENTIALS_UPDATED" from Awake until OnDestroy and pushes the authentication user ID and
 * password into the shared client, creating the client first if needed.
 */
using UnityEngine;
using DorvaDex.Data;

public abstract class GameManager : MonoBehaviour, IManager
{
	protected TManagerStatus _status;
	public string DisplayName = "Manager";
	private static TyrantMobileService _service = null;

	public GameManager() {
		_status = TManagerStatus.Uninitialized;
	}
	
	protected static TyrantMobileService Service
	{
		get {
			return _service;
		}
	}
	
	public TManagerStatus Status
	{
		get {
			return _status;
		}
	}
	
	public virtual void PreInit()
	{
		if(_service == null) {
			_service = new TyrantMobileService(AppInfo.SynapseServerUrl);
		}
	}

	public abstract void Startup();
	public abstract void Shutdown();

	public virtual void OnAPIResponse(JSONObject json) {
	}
	
	/// <summary>
	/// Subclasses that override Awake or OnDestroy must call the base versions so the listener is
	/// added and removed in pairs.
	/// </summary>
	protected virtual void Awake()
	{
		Messenger.AddListener("CREDENTIALS_UPDATED", OnCredentialsUpdated);
	}
	
	protected virtual void OnDestroy()
	{
		Messenger.RemoveListener("CREDENTIALS_UPDATED", OnCredentialsUpdated);
	}
	
	protected virtual void OnCredentialsUpdated()
	{
		if(Service == null) {
			PreInit();
		}
		
		Service.SetCredentials(Managers.Authentication.UserID, Managers.Authentication.Password);
	}
}
