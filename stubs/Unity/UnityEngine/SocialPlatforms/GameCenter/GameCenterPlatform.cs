// Stand-in for Unity's GameCenterPlatform (UnityEngine.SocialPlatforms.GameCenter): Apple Game Center; there is
// no banner to show.
namespace UnityEngine.SocialPlatforms.GameCenter
{
    public class GameCenterPlatform
    {
        public static void ShowDefaultAchievementCompletionBanner(bool value)
        {
        }
    }
}
