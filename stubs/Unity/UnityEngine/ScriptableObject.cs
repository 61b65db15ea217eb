// Stand-in for Unity's ScriptableObject (UnityEngine): a data object outside any scene; CreateInstance
// runs its Awake and OnEnable as Unity does.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Enable(so);
            return so;
        }

        internal static void Enable(ScriptableObject so)
        {
            EngineLoop.Call(so, "Awake");
            EngineLoop.Call(so, "OnEnable");
        }
    }
}
