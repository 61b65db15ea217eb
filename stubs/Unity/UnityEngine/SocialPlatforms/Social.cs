// Stand-in for Unity's Social API (UnityEngine): the platform sign-in stand-in; the local user is not signed in,
// and every report fails.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        private static readonly ILocalUser s_localUser = new LocalUser();

        public static ILocalUser localUser => s_localUser;

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (callback != null)
                callback(false);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            if (callback != null)
                callback(false);
        }

        private sealed class LocalUser : ILocalUser
        {
            public string id => "0";
            public bool authenticated => false;

            /// <summary>Sign-in is not available: calls back false at once.</summary>
            public void Authenticate(Action<bool> callback)
            {
                if (callback != null)
                    callback(false);
            }
        }
    }
}
