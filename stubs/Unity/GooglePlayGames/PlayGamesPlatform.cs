// Stand-in for the Google Play Games plugin's PlayGamesPlatform (namespace GooglePlayGames): no Google Play here, so
// the player is never signed in; Authenticate answers false on a later frame.
using System;
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static bool DebugLogEnabled;

        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public static PlayGamesPlatform Activate()
        {
            return Instance;
        }

        public bool IsAuthenticated()
        {
            return false;
        }

        public void Authenticate(Action<bool> callback)
        {
            if (DebugLogEnabled)
                Debug.Log("Google Play Games: sign-in is not available");
            StandInLoop.Later(() => callback(false));
        }

        public void SignOut()
        {
        }

        public string GetUserDisplayName()
        {
            return string.Empty;
        }
    }
}
