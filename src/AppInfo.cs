/*
 * Serves build settings and per-service keys from one AppInfo asset in Resources through static
 * properties, so callers never hold the asset themselves. The private instance property loads that
 * asset on first use and caches it, and the getters that read fields go through it. DevMode is
 * derived from Unity's debug-build flag and the serialized BuildConfiguration. Many keys come as
 * Dev/Live field pairs that DevMode chooses between, and SynapseServerUrl combines StagingMode and
 * DevMode to pick a server URL. The URL getters pass a non-empty check to MilaNex.Assert and then
 * return whatever is stored, even when it is empty.
 */
using System;

using UnityEngine;

using DorvaDex;


public class AppInfo : ScriptableObject
{
    /// <summary>
    /// Holds the revision, branch and build date of the build. Each value starts as an empty
    /// string, so an unset manifest reads as empty rather than null.
    /// </summary>
    [Serializable]
    public class BuildData
    {
        public string Revision = string.Empty;
        public string Branch = string.Empty;
        public string BuildDate = string.Empty;

    }

    static AppInfo _instance;

    /// <summary>
    /// Unity's overloaded == treats a missing or unloaded asset as null. If no asset named AppInfo
    /// exists, _instance stays null, every access tries the load again, and the getters that follow
    /// then fail on the null reference.
    /// </summary>
    private static AppInfo instance
    {
        get
        {
            if (_instance == null)
                _instance = Resources.Load<AppInfo>("AppInfo");
            return _instance;
        }
    }

    bool stagingMode = false;
	
	/// <summary>
	/// A fixed constant that never reads the asset.
	/// </summary>
	public static bool IsAmazonBuild
	{
		get{ return false;}
	}

    /// <summary>
    /// This needs both a debug build and a configuration other than Release. A development build
    /// set to Staging gives true. The same Staging configuration in a non-debug build gives false,
    /// and Release gives false in any build.
    /// </summary>
    public static bool DevMode
    {
        get { return Debug.isDebugBuild && instance._buildConfiguration != BuildConfiguration.Release; }
    }

    /// <summary>
    /// This depends only on the serialized configuration, so a non-debug build set to Staging still
    /// reports true.
    /// </summary>
    public static bool StagingMode
    {
        get { return instance._buildConfiguration == BuildConfiguration.Staging; }
    }

    public static void EnableStagingMode(bool enable)
    {
        instance.stagingMode = enable;
    }

    
    /// <summary>
    /// These fields are set in the inspector on the asset. The static properties below read them
    /// through instance, often choosing the Dev or Live member of a pair.
    /// </summary>
    [SerializeField] int client_version;
    [SerializeField] string assetUrl;
    [SerializeField] string devUrl;
    [SerializeField] string liveUrl;
    [SerializeField] string stagingUrl;
    [SerializeField] string iapAndroidPublicKeyDev;
    [SerializeField] string iapAndroidPublicKey;
    [SerializeField] string appleIdKeyDev;
    [SerializeField] string appleIdKeyLive;
    [SerializeField] string _clientID;
    [SerializeField] string keenWriteKeyDev;
    [SerializeField] string keenWriteKeyLive;
    [SerializeField] string keenProductIdDev;
    [SerializeField] string keenProductIdLive;
    [SerializeField] int swrveIdAndroidDev;
    [SerializeField] int swrveIdAndroidLive;
    [SerializeField] int swrveIdIosDev;
    [SerializeField] int swrveIdIosLive;
    [SerializeField] string swrveKeyAndroidDev;
    [SerializeField] string swrveKeyAndroidLive;
    [SerializeField] string swrveKeyIosDev;
    [SerializeField] string swrveKeyIosLive;
    [SerializeField] string swrveSenderID;
    [Header("deltaDNA")]
    [SerializeField] string deltaDnaEnvironmentKeyDev;
    [SerializeField] string deltaDnaEnvironmentKeyLive;
    [SerializeField] string deltaDnaAnalyticsKey;
    [SerializeField] string deltaDnaAnalyticsIDDev;
    [SerializeField] string deltaDnaAnalyticsIDLive;
    [SerializeField] string deltaDnaCollectUrl;
    [SerializeField] string deltaDnaEngageUrl;
    [SerializeField] int kongAppIdDev;
    [SerializeField] int kongAppIdLive;
    [SerializeField] int kongAppIdWebDev;
    [SerializeField] int kongAppIdWebLive;
    [SerializeField] string kongApiKeyDev;
    [SerializeField] string kongApiKeyLive;
    [SerializeField] string kongApiKeyWebDev;
    [SerializeField] string kongApiKeyWebLive;
    [SerializeField] string hockeyAppAndroidDev;
    [SerializeField] string hockeyAppAndroidLive;
    [SerializeField] string hockeyAppIosDev;
    [SerializeField] string hockeyAppIosLive;
    [SerializeField] string adjustGoogleAppToken;
    [SerializeField] string adjustGoogleSaleToken;
    [SerializeField] string adjustGoogleSession;
    [SerializeField] string adjustGoogleInstall;
    [SerializeField] string adjustIosAppToken;
    [SerializeField] string adjustIosSaleToken;
    [SerializeField] string adjustIosSession;
    [SerializeField] string adjustIosInstall;
    
    [Header("Bundle IDs")]
    [Tooltip("The bundle ID for the ios dev app. Note that this should not be the bundle ID for the officially released app, rather it is for the studio-owned dev app that we use for testing purposes.")]
    [SerializeField] string iosDevBundle;
    [SerializeField] public string kongBundle;
    [SerializeField] public string googleDevBundle;
    [SerializeField] public string googleStagingBundle;
    [SerializeField] public string googleBundle;
    [SerializeField] public string amazonBundle;
    [SerializeField] public string webBundle;


    [SerializeField] public string appName;
    [SerializeField] private string keyName;
    [SerializeField] public string packetZoomAppID;
    [SerializeField] public string packetZoomApiKey;
    [SerializeField]    
    BuildData _BuildManifest;
    [SerializeField]
    BuildConfiguration _buildConfiguration;
    
    // Settable for external Product deployments
    public static int CLIENT_VERSION
    {
        get { return instance.client_version; }
    }
    
    // 
    // All associated scriptable object properties return the appropriate value
    // the logic to determine which definition to return also needs to reside here
    // but may change based on a events, configuration, or data being presented in the app
    //

    public static string AssetUrl
    {
        get
        {
            // The assert only reports an empty field. Execution continues and returns the stored
            // value, which may be empty.
            MilaNex.Assert(!string.IsNullOrEmpty(instance.assetUrl), "AppInfo AssetUrl needs defined in " + instance.name, instance);
            return instance.assetUrl;
        }
    }

    public static string ImageUrl {
        // A constant string that is not read from the asset.
        get { return "https://cdn.example/havoc/images/"; }
    }

    private static string DevUrl {
        get {
            MilaNex.Assert(!string.IsNullOrEmpty(instance.devUrl), "AppInfo DevUrl needs defined in " + instance.name, instance);
            return instance.devUrl;
        }
    }

	/// <summary>
	/// This property is an instance member, unlike its neighbours, so SynapseServerUrl reaches it
	/// as instance.LiveUrl.
	/// </summary>
	private string LiveUrl {
		get {
			MilaNex.Assert(!string.IsNullOrEmpty(instance.liveUrl), "AppInfo LiveUrl needs defined in " + instance.name, instance);
			return liveUrl;
		}
	}
    
    private static string StagingUrl
    {
        get
        {
            MilaNex.Assert(!string.IsNullOrEmpty(instance.stagingUrl), "AppInfo StagingUrl needs defined in " + instance.name, instance);
            return instance.stagingUrl;
        }
    }

    public static string IAPAndroidPublicKey
    {
        // This shows the Dev/Live pattern used below. In a debug build whose configuration is not
        // Release the Dev field is returned, and otherwise the live field.
        get { return DevMode ? instance.iapAndroidPublicKeyDev : instance.iapAndroidPublicKey; }
    }

    public static string AppleIDKey
    {
        get { return DevMode ? instance.appleIdKeyDev : instance.appleIdKeyLive; }
    }

    public static string ClientID
    {
        get { return instance._clientID; }
    }

    public static string KeenKey
    {
        get { return DevMode ? instance.keenWriteKeyDev : instance.keenWriteKeyLive; }
    }

    public static string KeenId
    {
        get { return DevMode ? instance.keenProductIdDev : instance.keenProductIdLive; }
    }

    public static int SwrveId
    {
        get { return DevMode ? instance.swrveIdAndroidDev : instance.swrveIdAndroidLive; }
    }

    public static string SwrveKey
    {
        get { return DevMode ? instance.swrveKeyAndroidDev : instance.swrveKeyAndroidLive; }
    }

    public static object SwrveSenderID
    {
        // This is declared as object, but the value it returns is the serialized string.
        get { return instance.swrveSenderID; }
    }

    public static string DeltaDnaEnvironmentKey
    {
        get { return DevMode ? instance.deltaDnaEnvironmentKeyDev : instance.deltaDnaEnvironmentKeyLive; }
    }

    public static string DeltaDnaAnalyticsKey
    {
        // This getter and the collect and engage URLs below have a single field and do not depend
        // on DevMode.
        get { return instance.deltaDnaAnalyticsKey; }
    }

    public static string DeltaDnaAnalyticsID
    {
        get { return DevMode ? instance.deltaDnaAnalyticsIDDev : instance.deltaDnaAnalyticsIDLive; }
    }

    public static string DeltaDnaCollectUrl
    {
        get { return instance.deltaDnaCollectUrl; }
    }

    public static string DeltaDnaEngageUrl
    {
        get { return instance.deltaDnaEngageUrl; }
    }

    public static int KongAppID
    {
        get { return DevMode ? instance.kongAppIdDev : instance.kongAppIdLive; }
    }

    public static string KongApiKey
    {
        get { return DevMode ? instance.kongApiKeyDev : instance.kongApiKeyLive; }
    }

    public static string HockeyAppKeyLive {
        // Both the live key and the dev key are exposed, and neither switches on DevMode, so the
        // caller chooses which one to use.
        get { return instance.hockeyAppAndroidLive; }
    }

    public static string HockeyAppKeyDev
    {
        get { return instance.hockeyAppAndroidDev; }
    }
    
    public static string AdjustAppToken
    {
        // The four token getters return the fields with Google in their names, whatever the mode
        // or platform.
        get { return instance.adjustGoogleAppToken; }
    }

    public static string AdjustSession
    {
        get { return instance.adjustGoogleSession; }
    }

    public static string AdjustInstall
    {
        get { return instance.adjustGoogleInstall; }
    }

    public static string AdjustSaleToken
    {
        get { return instance.adjustGoogleSaleToken; }
    }

    public static string AdjustLogLevel
    {
        // The log level and the environment string are fixed literals chosen by DevMode, not asset
        // fields.
        get { return DevMode ? "verbose" : "info"; }
    }

    public static string AdjustEnvironment
    {
        get { return DevMode ? "sandbox" : "production"; }
    }

    public static string IosDevBundle {
        get { return instance.iosDevBundle; }
    }

    public static string GoogleDevBundle {
        get { return instance.googleDevBundle; }
    }

    public static string GoogleStagingBundle
    {
        get { return instance.googleStagingBundle; }
    }

    public static string GoogleLiveBundle {
        get { return instance.googleBundle; }
    }

    public static string AmazonBundle
    {
        get { return instance.amazonBundle; }
    }

    public static string WebBundle
    {
        get { return instance.webBundle; }
    }

    public static bool IsUsingGooglePlayGames {
        // This depends on the running app's identifier, not on the asset. It is true only when the
        // identifier ends with the text google.
        get { return Application.identifier.EndsWith("google"); }
    }

    public static string ProductName {
        get { return instance.appName; }
    }

    public static string KeyName {
        get { return instance.keyName; }
    }

    public static string PacketZoomAppID {
        get { return instance.packetZoomAppID; }
    }

    public static string PacketZoomApiKey {
        get { return instance.packetZoomApiKey; }
    }

    public static string SynapseServerUrl {
        get {
            // Staging is checked first. A Staging configuration returns StagingUrl even in a
            // non-debug build. Otherwise a debug build whose configuration is not Release returns
            // DevUrl. Every other case, including Release and any non-debug build, returns the
            // live URL.
            if (StagingMode) return StagingUrl;
            if (DevMode) return DevUrl;
            else return instance.LiveUrl;
        }
    }

    /// <summary>
    /// This returns the asset's own BuildData object, so changing its fields changes the values
    /// that later readers see in memory.
    /// </summary>
    public static BuildData BuildManifest
    {
        get { return instance._BuildManifest; }
    }

    public static BuildConfiguration BuildConfiguration
    {
        get { return instance._buildConfiguration; }
    }

}
