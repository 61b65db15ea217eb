// Stand-in for Unity's MonoBehaviour (UnityEngine): the base of game scripts. Message methods (Awake,
// Start, Update, ...) are found by reflection and run by EngineLoop; coroutines and Invoke run on the
// frame loop.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;   // Awake has run
        internal bool live;     // OnEnable has run without a matching OnDisable
        internal bool started;  // Start has run

        public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.StartCoroutine(this, routine); }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo m = EngineLoop.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return StartCoroutine((IEnumerator)m.Invoke(this, value == null ? null : new[] { value }));
        }

        public void StopCoroutine(IEnumerator routine) { EngineLoop.StopCoroutines(this, routine, null); }
        public void StopCoroutine(Coroutine routine) { if (routine != null) EngineLoop.StopCoroutines(this, null, routine); }
        public void StopAllCoroutines() { EngineLoop.StopCoroutines(this, null, null); }

        /// <summary>Calls the method after the given seconds, unless this behaviour is destroyed first.</summary>
        public void Invoke(string methodName, float time) { EngineLoop.QueueInvoke(this, methodName, time); }
        public void CancelInvoke(string methodName) { EngineLoop.CancelInvokes(this, methodName); }
    }
}
