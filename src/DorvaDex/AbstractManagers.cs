/*
 * Finds, creates and starts the game's managers, which are declared as static properties marked
 * with [Manager]. Awake finds a component for each marked property through reflection, assigns it
 * to the property and calls PreInit. It also sorts the managers into numbered stages, with
 * unstaged managers placed last. A coroutine then starts the stages in order, waits for each
 * manager in a stage to report Started and broadcasts INIT_PROGRESS percentages. Afterward it sets
 * IsReady and broadcasts MANAGERS_BECAME_READY. A connection error event loads the LostConnection
 * scene and stops startup. Shutdown goes through the stages in reverse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using DorvaDex.Data;
using UnityEngine;
using UnityEngine.SocialPlatforms.GameCenter;
using UnityEngine.SceneManagement;

namespace DorvaDex
{
    public class AbstractManagers : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared by DestroyAllManagers. The static entry points use it to reach
        /// the live object.
        /// </summary>
        protected static AbstractManagers instance;

        [Manager] public static WWWManager WWW { get; protected set; }

        [Manager] public static TimeManager GameTime { get; protected set; }

        /// <summary>
        /// With these attributes the stages are Popup at 0, DataCache at 1, and then WWW and
        /// GameTime in a final default stage.
        /// </summary>
        [Manager(InitStageArg = 0)] public static PopupManager Popup { get; protected set; }

        [Manager(InitStageArg = 1)] public static DataCacheManager DataCache { get; protected set; }

        private int managersStartedCount;
        private int totalManagersCount;

        private bool isReady;
        public static bool IsReady
        {
            get { return instance != null && instance.isReady; }
        }

        private List<IManager> allManagers;
        private List<List<IManager>> initializationOrder;

        // used by the tracked login system
        private bool isWaitingForGameCenterLoginAttempt;

        protected void Awake()
        {
            // The listeners are registered before the manager coroutine starts, so a connection
            // error raised during startup is caught.
            instance = this;
            isReady = false;
            totalManagersCount = 0;
            managersStartedCount = 0;

            // The loaded asset is not kept here. AppInfo keeps its own reference when it is first
            // used.
            Resources.Load<AppInfo>("AppInfo");

            // set the watches for connection error events
            Messenger<string>.AddListener("CONNECTION_WWW_ERROR", OnConnectionWWWError);
            Messenger<string>.AddListener("CONNECTION_BAD_RESPONSE", OnConnectionBadResponse);

            BeginPlatformLogins();

            InitializeProperties();
            StartCoroutine(StartupManagers());
        }

        private void OnDestroy()
        {
            Messenger<string>.RemoveListener("CONNECTION_WWW_ERROR", OnConnectionWWWError);
            Messenger<string>.RemoveListener("CONNECTION_BAD_RESPONSE", OnConnectionBadResponse);
        }

        // called prior to any other actions in this class
        void BeginPlatformLogins()
        {
            // Only the Android hook is called here. Subclasses can override it.
            BeginLogin_Android();
        }

        // an (optional) platform specific login system
        protected virtual void BeginLogin_iPhone()
        {
            // IsWaitingForLogins reports true until OnGameCenterAuthComplete clears this flag.
            isWaitingForGameCenterLoginAttempt = true;
            GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);
            Social.localUser.Authenticate(OnGameCenterAuthComplete);
        }

        protected virtual void BeginLogin_Android()
        {
        }

        protected virtual void BeginLogin_Webplayer()
        {
        }

        /// <summary>
        /// Called when GameCenter has finished determining the user was is authenticated or not
        /// </summary>
        /// <param name="success">If set to <c>true</c> success.</param>
        private void OnGameCenterAuthComplete(bool success)
        {
            isWaitingForGameCenterLoginAttempt = false;
        }

        // indicates when all logins are complete
        protected virtual bool IsWaitingForLogins
        {
            get { return isWaitingForGameCenterLoginAttempt; }
        }

        // pass the JSON response to all managers for consideration
        public static void DispatchAPIResponse(JSONObject json)
        {
            // Responses that arrive before Awake or after DestroyAllManagers are dropped.
            if (instance == null)
                return;

            for (int i = 0; i < instance.allManagers.Count; ++i)
            {
                instance.allManagers[i].OnAPIResponse(json);
            }
        }

        private IManager AcquireComponent(PropertyInfo p, ManagerAttribute attr)
        {
            IManager manager = null;

            // use a custom hookup if specified
            if (!string.IsNullOrEmpty(attr.CustomHookup))
            {
                MethodInfo mi = this.GetType().GetMethod(attr.CustomHookup, BindingFlags.NonPublic | BindingFlags.Instance);
                manager = mi.Invoke(this, null) as IManager;
            }

            // check for an existing component
            if (manager == null)
            {
                manager = gameObject.GetComponent(p.PropertyType) as IManager;
            }

            // add a new component
            if (manager == null)
            {
                manager = gameObject.AddComponent(p.PropertyType) as IManager;
            }

            return manager;
        }

        private void InitializeProperties()
        {
            // FlattenHierarchy also returns public static properties declared on base classes, so
            // a subclass can add its own [Manager] properties.
            PropertyInfo[] properties = this.GetType().GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);

            allManagers = new List<IManager>();
            initializationOrder = new List<List<IManager>>();

            List<IManager> defaultStage = new List<IManager>();

            foreach (PropertyInfo pi in properties)
            {
                // get any manager attributes that have been assigned to the property
                object[] atts = pi.GetCustomAttributes(typeof(ManagerAttribute), true);
                ManagerAttribute ma = (atts.Length > 0) ? atts[0] as ManagerAttribute : null;

                // if a manager attribute is present, find or create the manager and 
                // assign it to the property
                if (ma != null)
                {
                    totalManagersCount++;

                    IManager manager = AcquireComponent(pi, ma);
                    allManagers.Add(manager);
                    pi.SetValue(this, manager, null);

                    // add to the specified init stage, or create a default stage
                    // to initialize unstaged managers.
                    if (ma.InitStage != null)
                    {
                        // This pads the list with empty stages up to the requested index.
                        // InitStage 3 with only stage 0 present adds stages 1, 2 and 3, and empty
                        // stages finish at once. A negative stage makes the indexer throw.
                        while (initializationOrder.Count <= ma.InitStage)
                            initializationOrder.Add(new List<IManager>());

                        initializationOrder[ma.InitStage.Value].Add(manager);
                    }
                    else
                        defaultStage.Add(manager);

                    // PreInit runs as each manager is found, before any manager in any stage runs
                    // Startup.
                    manager.PreInit();
                }
            }

            // add the unstaged managers to the end of the line
            initializationOrder.Add(defaultStage);
        }

        // allow the Managers to be initialized up to this point
        public static void ForceStartup()
        {
            instance.StartCoroutine(instance.StartupManagers());
        }

        private IEnumerator StartupManagers()
        {
            // Waits one frame after Awake before starting any stage.
            yield return null;

            for (int i = 0; i < initializationOrder.Count; ++i)
            {
                yield return StartCoroutine(BatchStartupManagers(initializationOrder[i]));

                // A connection failure stops the stages that remain, and IsReady stays false.
                if (_connectionFailure)
                    yield break;
            }

            isReady = true;

            Messenger.Broadcast("MANAGERS_BECAME_READY");
        }

        private IEnumerator BatchStartupManagers(List<IManager> stage)
        {
            yield return null;

            foreach (IManager manager in stage)
            {
                // Startup is called on the whole stage first. The loop below then polls each frame
                // until every manager in the stage reports Started.
                manager.Startup();
            }

            yield return null;

            List<IManager> managersToBeStarted = new List<IManager>(stage);
            while (managersToBeStarted.Count > 0)
            {
                if (_connectionFailure)
                {
                    _Log<SLog.Manager>.Error("Managers startup aborted due to connection failure");
                    yield break;
                }

                for (int i = 0; i < managersToBeStarted.Count; ++i)
                {
                    if (managersToBeStarted[i].Status == TManagerStatus.Started)
                        managersToBeStarted.RemoveAt(i--);
                }

                // Progress counts managers from finished stages plus the managers started in this
                // stage. With 4 managers in total, 1 from earlier stages and both of a 2-manager
                // stage started, progress is 3 and the broadcast is 75. An empty stage never
                // enters the loop, so the division is skipped.
                int progress = managersStartedCount + (stage.Count - managersToBeStarted.Count);

                Messenger<int>.Broadcast("INIT_PROGRESS", (int)(((float)progress / totalManagersCount) * 100));

                yield return null;
            }

            // This adds the whole stage size, so progress in the next stage starts from that
            // total.
            managersStartedCount += stage.Count;

            _connectionFailure = false;
            yield break;
        }

        #region Shutdown

        // allow managers to shutdown
        public static void ForceShutdown()
        {
            instance.StartCoroutine(instance.ShutdownManagers());
        }

        private IEnumerator ShutdownManagers()
        {
            // The stages are walked in reverse order, and so are the managers within each stage,
            // so later stages shut down before the ones they followed.
            for (int i = initializationOrder.Count - 1; i >= 0; --i)
            {
                for (int j = initializationOrder[i].Count - 1; j >= 0; --j)
                {
                    IManager manager = initializationOrder[i][j];

                    if (manager.Status == TManagerStatus.Started)
                        manager.Shutdown();

                    // Waits frame by frame for each manager to leave Started before moving to the
                    // previous one.
                    while (manager.Status == TManagerStatus.Started)
                        yield return 0;
                }
            }
            _connectionFailure = false;
            Debug.LogWarning("MANAGERS SHUTDOWN");
            Messenger.Broadcast("MANAGERS_SHUTDOWN");
            yield break;
        }
        #endregion
        #region Error Handling
        private void OnConnectionWWWError(string msg)
        {
            // After the first error, later errors are ignored, so LostConnection is loaded only
            // once until the flag is cleared.
            if (_connectionFailure)
                return;

            Debug.LogError("connection www error: " + msg);
            _connectionFailure = true;
            SceneManager.LoadSceneAsync("LostConnection");
        }

        private void OnConnectionBadResponse(string response)
        {
            if (_connectionFailure)
                return;

            Debug.LogError("connection bad response: " + response);
            _connectionFailure = true;
            SceneManager.LoadSceneAsync("LostConnection");
        }
        #endregion

        #region Destroy
        // Force Destruction
        public void DestroyAllManagers()
        {
            // Static access is cut off first, so DispatchAPIResponse stops delivering to managers
            // that are being torn down.
            instance = null;
            StartCoroutine(ShutdownManagers());

            PropertyInfo[] properties = this.GetType().GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);

            foreach (PropertyInfo pi in properties)
            {
                // get any manager attributes that have been assigned to the property
                object[] atts = pi.GetCustomAttributes(typeof(ManagerAttribute), true);
                ManagerAttribute ma = (atts.Length > 0) ? atts[0] as ManagerAttribute : null;

                // if a manager attribute is present, clear the property
                if (ma != null)
                {
                    // Each [Manager] static property is cleared, so later reads return null
                    // instead of a destroyed component.
                    pi.SetValue(this, null, null);
                }
            }

            GameObject.Destroy(this.gameObject);
        }

        private bool _connectionFailure;

        #endregion

    }
}
