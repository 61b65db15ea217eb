// Stand-in for Unity's QualitySettings (UnityEngine): keeps the settings the game makes.
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
