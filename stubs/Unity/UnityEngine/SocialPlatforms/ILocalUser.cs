// Stand-in for Unity's ILocalUser and IUserProfile (UnityEngine.SocialPlatforms): the signed-in player of the
// platform's social service.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }
}
