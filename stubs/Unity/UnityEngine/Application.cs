// Stand-in for Unity's Application (UnityEngine) and its enums: an Android build of the game
// (identifier com.example.mobile.havoc.google, as AppManager.ANDROID_BUNDLE), English, on the local
// network. persistentDataPath is the folder named by HAVOC_DATA, else ~/.havoc. OpenURL and
// ExternalEval are logged; Quit asks EngineLoop to stop.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8,
        Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum SystemLanguage
    {
        Chinese = 6, Dutch = 9, English = 10, French = 14, German = 15, Italian = 21, Japanese = 22,
        Korean = 23, Portuguese = 28, Russian = 30, Spanish = 34, Unknown = 42
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("HAVOC_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".havoc");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>
        /// dataPath here is the running program's base folder with any trailing slash or backslash
        /// removed, whereas Unity points it at the game's own data folder.
        /// </summary>
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static string identifier { get { return "com.example.mobile.havoc.google"; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url) { Debug.Log("[Application] OpenURL " + url); }
        public static void ExternalEval(string script) { Debug.Log("[Application] ExternalEval " + script); }
        public static void Quit() { EngineLoop.QuitRequested = true; }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Havoc console player"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static string graphicsDeviceName { get { return "None"; } }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    /// <summary>A landscape 1920x1080 screen.</summary>
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static Resolution currentResolution { get { return new Resolution { width = 1920, height = 1080 }; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        /// <summary>
        /// The fullscreen argument is ignored, unlike Unity, which also switches the window mode,
        /// and width and height take the new size as soon as this returns.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }
}
