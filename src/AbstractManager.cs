/*
 * MonoBehaviour base for managers: subclasses implement PreInit, Startup and Shutdown and set
 * _status, and OnAPIResponse ignores responses unless overridden.
 */
using DorvaDex.Data;
using UnityEngine;

public abstract class AbstractManager : MonoBehaviour, IManager
{
    protected TManagerStatus _status;

    public abstract void PreInit();
    public abstract void Startup();
    public abstract void Shutdown();

    public TManagerStatus Status => _status;

    public virtual void OnAPIResponse(JSONObject json)
    {
    }
}
