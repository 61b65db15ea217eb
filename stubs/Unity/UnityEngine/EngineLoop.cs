// Stand-in for the Unity player's frame loop (UnityEngine). Not a Unity API: the plumbing that the
// console player (stubs/Player) and the tests drive.
//
// Public API:
//   Func<string, bool> SceneBuilder   builds the named scene's objects (all components exist before the
//                                      first Awake); returns false when the name is unknown.
//   void Step()                        runs exactly one frame: pending scene loads, Start, Update,
//                                      Invoke and coroutines, LateUpdate, end-of-frame coroutines,
//                                      destroys, then waits out the frame at Application.targetFrameRate
//                                      (60 when unset).
//   bool RunUntil(cond, timeout)       runs frames until cond() holds (true) or timeout seconds pass (false).
//   bool QuitRequested                 set by Application.Quit.
//   bool SendMessageToActive(name, m)  GameObject.SendMessage(m) to the newest active object so named
//                                      ("Parent/Child" names a child by its parent's name).
//   GameObject FindActive(name)        that newest active object so named ("NAME#N": the Nth so named,
//                                      oldest first), else null.
//   void PressBack()                   the back key (KeyCode.Escape) is down during the next frame.
//   void Pause(paused)                 the app goes to the background (true) or comes back (false):
//                                      OnApplicationPause(paused) to every active script.
//   void FillPlaceholders(component)   fills the component's serialized reference fields with blank
//                                      placeholder objects, as Resources.Load does for prefabs.
//   GameObject NewPlaceholder(name)    a scene object standing for content that was never written: a
//                                      child or component the game asks it for is made blank on demand.
//   void Shutdown()                    OnApplicationQuit to all, destroys every object and resets the
//                                      loop, so that a game can boot again in the same process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the player's frame loop on a single thread. Static lists hold every registered
    /// object, script, coroutine, queued destroy, Invoke and scene load, and each Step walks them
    /// in a fixed order. Script messages are called by reflection through Call and FindMethod,
    /// which log exceptions instead of rethrowing them. Objects created while a build is open are
    /// woken only when the outermost build ends, because BeginBuild and EndBuild nest by a counter,
    /// so all of a scene's components exist before any Awake runs. Shutdown clears all of this
    /// state so that a later boot starts again from frame zero.
    /// </summary>
    public static class EngineLoop
    {
        public static Func<string, bool> SceneBuilder;

        public static bool QuitRequested { get; internal set; }

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();
        private static readonly List<Tuple<MonoBehaviour, string, double>> invokes = new List<Tuple<MonoBehaviour, string, double>>();
        private static readonly List<KeyValuePair<string, AsyncOperation>> sceneLoads = new List<KeyValuePair<string, AsyncOperation>>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        private static int building;
        private static List<GameObject> built;
        internal static bool creatingAssets;

        private static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static int frame;
        internal static double frameStart;
        internal static double deltaTime = 1.0 / 60;
        private static bool inEndOfFrame;
        private static volatile bool backPending;
        internal static bool backDown;

        internal static Scene activeScene;
        private static int sceneHandle;

        internal static double Now { get { return clock.Elapsed.TotalSeconds; } }

        // ---------------------------------------------------------------- the player's calls

        public static void Step()
        {
            double now = Now;
            if (frame > 0) deltaTime = now - frameStart;
            frameStart = now;
            frame++;
            backDown = backPending;
            backPending = false;

            // Loads asked for while these run wait for the next frame.
            foreach (KeyValuePair<string, AsyncOperation> load in sceneLoads.ToArray())
            {
                sceneLoads.Remove(load);
                LoadSceneNow(load.Key);
                load.Value.isDone = true;
            }

            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.destroyed && mb.live && !mb.started)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.destroyed && mb.live && mb.started) Call(mb, "Update");

            foreach (Tuple<MonoBehaviour, string, double> inv in invokes.ToArray())
            {
                if (inv.Item3 > frameStart) continue;
                invokes.Remove(inv);
                if (!inv.Item1.destroyed) Call(inv.Item1, inv.Item2);
            }
            RunCoroutines();

            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.destroyed && mb.live && mb.started) Call(mb, "LateUpdate");

            inEndOfFrame = true;
            RunCoroutines();
            inEndOfFrame = false;

            RunDestroys();
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);

            // When Application.targetFrameRate is zero or below, this stub paces frames at 60 per
            // second. Unity instead uses the platform's default rate.
            int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            double wait = frameStart + 1.0 / fps - Now;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        }

        public static bool RunUntil(Func<bool> condition, double timeoutSeconds)
        {
            double end = Now + timeoutSeconds;
            while (true)
            {
                if (condition()) return true;
                if (Now >= end) return false;
                Step();
            }
        }

        public static bool SendMessageToActive(string objectName, string method)
        {
            GameObject target = FindActive(objectName);
            if (target == null) return false;
            target.SendMessage(method);
            return true;
        }

        /// <summary>The newest active object so named ("NAME#N": the Nth from the oldest), else null (and a log line).</summary>
        public static GameObject FindActive(string objectName)
        {
            int hash = objectName.LastIndexOf('#'), nth = 0;
            string name = hash > 0 && int.TryParse(objectName.Substring(hash + 1), out nth) ? objectName.Substring(0, hash) : objectName;
            var found = new List<GameObject>();
            foreach (GameObject go in LiveGameObjects())
                if (NamePathMatches(go, name) && go.activeInHierarchy) found.Add(go);
            GameObject target = nth <= 0 ? (found.Count > 0 ? found[found.Count - 1] : null) : nth <= found.Count ? found[nth - 1] : null;
            if (target == null) Debug.Log("No active object named " + objectName);
            return target;
        }

        /// <summary>"A/B" names an object B whose parent is A (as GameObject.Find's paths do).</summary>
        private static bool NamePathMatches(GameObject go, string path)
        {
            string[] parts = path.Split('/');
            Transform t = go.transform;
            for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
                if (t == null || t.gameObject.name != parts[i]) return false;
            return true;
        }

        public static void PressBack() { backPending = true; }

        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.destroyed && mb.go.activeInHierarchy) Call(mb, "OnApplicationPause", paused);
        }

        public static void FillPlaceholders(Component component) { Placeholders.Fill(component, Placeholders.Depth); }

        /// <summary>A scene object whose content was never written: a blank placeholder.</summary>
        public static GameObject NewPlaceholder(string name) { return new GameObject(name) { placeholder = true }; }

        public static void Shutdown()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.destroyed && mb.go.activeInHierarchy) Call(mb, "OnApplicationQuit");
            // Objects made by OnDisable/OnDestroy handlers go in a following round.
            for (int round = 0; round < 5; round++)
            {
                List<GameObject> roots = objects.FindAll(o => !o.destroyed && o._transform._parent == null);
                if (roots.Count == 0) break;
                foreach (GameObject go in roots) DestroyGameObject(go);
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            destroys.Clear();
            invokes.Clear();
            sceneLoads.Clear();
            building = 0;
            built = null;
            QuitRequested = false;
            backPending = backDown = false;
            frame = 0;
            frameStart = 0;
            deltaTime = 1.0 / 60;
            clock.Restart();
            activeScene = default(Scene);
            Resources.ClearCache();
            PlayerPrefs.Reload();
        }

        // ---------------------------------------------------------------- objects and messages

        internal static void Register(GameObject go)
        {
            if (creatingAssets)
            {
                go.isAsset = true;
                return;
            }
            objects.Add(go);
            if (building > 0) built.Add(go);
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed) yield return go;
        }

        internal static List<Object> LiveObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in LiveGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c)) found.Add(c);
            }
            return found;
        }

        /// <summary>Creation of objects whose Awake waits until the outermost build ends.</summary>
        internal static void BeginBuild()
        {
            if (building++ == 0) built = new List<GameObject>();
        }

        internal static void EndBuild()
        {
            if (--building > 0) return;
            List<GameObject> list = built;
            built = null;
            foreach (GameObject go in list)
                if (go.activeInHierarchy) ActivateTree(go);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c.go.isAsset || !(c is MonoBehaviour mb)) return;
            behaviours.Add(mb);
            if (building == 0 && c.go.activeInHierarchy) Wake(mb);
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                // A placeholder's component wakes with the references its (unwritten) prefab held.
                if (mb.go.placeholder) Placeholders.Fill(mb, Placeholders.Depth);
                Call(mb, "Awake");
            }
            if (mb.enabled && !mb.live && !mb.destroyed && mb.go.activeInHierarchy)
            {
                mb.live = true;
                Call(mb, "OnEnable");
            }
        }

        internal static void Activate(GameObject go)
        {
            if (building == 0) ActivateTree(go);
        }

        private static void ActivateTree(GameObject go)
        {
            for (int i = 0; i < go.components.Count; i++)
            {
                if (go.components[i] is MonoBehaviour mb && !mb.destroyed) Wake(mb);
                if (!go.activeInHierarchy) return;
            }
            foreach (Transform child in go._transform.children.ToArray())
                if (child.go.activeSelf && go.activeInHierarchy) ActivateTree(child.go);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                StopCoroutines(mb, null, null);
                if (mb.live)
                {
                    mb.live = false;
                    Call(mb, "OnDisable");
                }
            }
            foreach (Transform child in go._transform.children.ToArray())
                if (child.go.activeSelf) Deactivate(child.go);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (building > 0 || !mb.awoken || mb.go == null || !mb.go.activeInHierarchy) return;
            if (mb.enabled && !mb.live)
            {
                mb.live = true;
                Call(mb, "OnEnable");
            }
            else if (!mb.enabled && mb.live)
            {
                mb.live = false;
                Call(mb, "OnDisable");
            }
        }

        /// <summary>A method of the script class or its bases (any access), with the given parameter count.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            var key = (type, name, parameters);
            lock (methods)
            {
                if (methods.TryGetValue(key, out MethodInfo found)) return found;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && m.GetParameters().Length == parameters && !m.IsGenericMethodDefinition)
                        {
                            found = m;
                            break;
                        }
                    }
                    if (found != null) break;
                }
                methods[key] = found;
                return found;
            }
        }

        /// <summary>Calls a message method if the object has one; exceptions are logged, as Unity does.</summary>
        internal static bool Call(Object target, string name, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), name, args.Length);
            if (m == null) return false;
            try
            {
                object result = m.Invoke(target, args.Length == 0 ? null : args);
                if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return true;
        }

        internal static bool CallMessage(MonoBehaviour mb, string name, object value)
        {
            if (value != null && FindMethod(mb.GetType(), name, 1) != null) return Call(mb, name, value);
            if (FindMethod(mb.GetType(), name, 0) != null) return Call(mb, name);
            return FindMethod(mb.GetType(), name, 1) != null && Call(mb, name, new object[] { null });
        }

        // ---------------------------------------------------------------- destroy

        internal static void QueueDestroy(Object obj, float t)
        {
            if (obj == null) return;
            GameObject go = obj as GameObject ?? (obj as Component)?.go;
            if (go != null && go.isAsset)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss: " + obj.name);
                return;
            }
            destroys.Add(new KeyValuePair<Object, double>(obj, frameStart + t));
        }

        private static void RunDestroys()
        {
            for (int round = 0; round < 10; round++)
            {
                var due = destroys.FindAll(d => d.Value <= frameStart);
                if (due.Count == 0) return;
                destroys.RemoveAll(d => d.Value <= frameStart);
                foreach (KeyValuePair<Object, double> d in due) DestroyNow(d.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                DestroyGameObject(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb, null, null);
                    if (mb.live)
                    {
                        mb.live = false;
                        Call(mb, "OnDisable");
                    }
                    if (mb.awoken) Call(mb, "OnDestroy");
                }
                c.go.components.Remove(c);
                c.destroyed = true;
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed) return;
            if (go.activeInHierarchy) Deactivate(go);
            CallOnDestroy(go);
            MarkDestroyed(go);
            Transform parent = go._transform._parent;
            if (parent != null) parent.children.Remove(go._transform);
            go._transform._parent = null;
        }

        private static void CallOnDestroy(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
            foreach (Transform child in go._transform.children.ToArray()) CallOnDestroy(child.go);
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb) StopCoroutines(mb, null, null);
            }
            foreach (Transform child in go._transform.children) MarkDestroyed(child.go);
        }

        // ---------------------------------------------------------------- Invoke and coroutines

        internal static void QueueInvoke(MonoBehaviour mb, string method, float time)
        {
            invokes.Add(Tuple.Create(mb, method, frameStart + Math.Max(time, 0.0001f)));
        }

        internal static void CancelInvokes(MonoBehaviour mb, string method)
        {
            invokes.RemoveAll(inv => inv.Item1 == mb && inv.Item2 == method);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: the routine is null");
                return null;
            }
            if (owner.destroyed || !owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine, Coroutine one)
        {
            foreach (Coroutine co in coroutines)
            {
                if (co.owner != owner) continue;
                if (routine != null && co.routine != routine) continue;
                if (one != null && co != one) continue;
                co.done = true;
            }
        }

        // Runs the coroutine until its next yield.
        private static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitFor = y;
                co.readyFrame = frame + 1;
                // resumeAt is frameStart plus the seconds, and Step takes frameStart from a
                // wall-clock stopwatch. Unity's WaitForSeconds counts scaled game time instead.
                if (y is WaitForSeconds w) co.resumeAt = frameStart + w.seconds;
                else if (y is WaitForEndOfFrame) co.readyFrame = inEndOfFrame ? frame + 1 : frame;
                else if (y is Coroutine c)
                {
                    if (c.done) co.waitFor = null;
                    else c.waiters.Add(co);
                }
                return;
            }
        }

        private static void Finish(Coroutine co)
        {
            co.done = true;
            foreach (Coroutine w in co.waiters.ToArray())
            {
                if (w.done || w.waitFor != co) continue;
                w.waitFor = null;
                Advance(w);
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed)
                {
                    co.done = true;
                    continue;
                }
                if ((co.waitFor is WaitForEndOfFrame) != inEndOfFrame || frame < co.readyFrame) continue;
                object w = co.waitFor;
                if (w is Coroutine c && !c.done) continue;
                if (w is WaitForSeconds && frameStart < co.resumeAt) continue;
                if (w is AsyncOperation op && !op.isDone) continue;
                if (w is CustomYieldInstruction cy && cy.keepWaiting) continue;
                co.waitFor = null;
                Advance(co);
            }
        }

        // ---------------------------------------------------------------- scenes

        internal static void QueueSceneLoad(string name, AsyncOperation op)
        {
            sceneLoads.Add(new KeyValuePair<string, AsyncOperation>(name, op));
        }

        private static void LoadSceneNow(string name)
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go._transform._parent == null && !go.kept) DestroyGameObject(go);
            activeScene = new Scene(name, ++sceneHandle);

            BeginBuild();
            bool known = false;
            try
            {
                known = SceneBuilder != null && SceneBuilder(name);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                EndBuild();
            }
            // In this stub, a name the SceneBuilder does not know still destroys the current
            // scene's roots and leaves an empty scene with a new handle. Unity logs an error for a
            // scene missing from the build and keeps the current scene loaded.
            if (!known)
                Debug.LogError("Scene '" + name + "' is not in the player's scene table; it loads empty.");

            SceneManager.RaiseSceneLoaded(activeScene);
        }

        internal static GameObject[] SceneRoots(Scene scene)
        {
            var roots = new List<GameObject>();
            if (scene.handle != activeScene.handle) return roots.ToArray();
            foreach (GameObject go in LiveGameObjects())
                if (go._transform._parent == null && !go.kept) roots.Add(go);
            return roots.ToArray();
        }
    }
}
