// Stand-in for Unity's Time (UnityEngine): real seconds; time and deltaTime are taken at the start of
// each frame of EngineLoop.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get { return (float)EngineLoop.frameStart; } }
        public static float deltaTime { get { return (float)EngineLoop.deltaTime; } }
        public static float realtimeSinceStartup { get { return (float)EngineLoop.Now; } }
    }
}
