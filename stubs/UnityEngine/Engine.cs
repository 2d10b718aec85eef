// Stand-in for the Unity player loop. It keeps every object, sends the scripts' messages
// (found by reflection, private ones included), runs coroutines, Invoke, trigger checks,
// Destroy and scene loads. The public members of Engine are what the host program needs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour target, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<(Object target, float time)> destroys = new List<(Object, float)>();
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
        static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        static int loading;
        static int sceneHandle;
        static int? pendingScene;
        internal static int frame;
        internal static string activeSceneName = "";
        internal static int activeSceneIndex = -1;

        // ---- what the host uses ----

        /// <summary>Registers a scene builder; the order of registration is the build index.</summary>
        public static void RegisterScene(string name, Action build) => scenes.Add((name, build));

        /// <summary>Registers a prefab for Resources.Load under its path; it takes no part in the scene.</summary>
        public static void RegisterPrefab(string path, GameObject prefab) { MakeAsset(prefab); prefabs[path] = prefab; }

        /// <summary>Creates an asset object (a prefab root) that takes no part in the scene.</summary>
        public static GameObject CreateAsset(string name, params Type[] types)
        {
            loading++;
            var go = new GameObject(name, types);
            MakeAsset(go);
            loading--;
            return go;
        }

        static void MakeAsset(GameObject go) { go.isAsset = true; go.transform.parentValue?.children.Remove(go.transform); go.transform.parentValue = null; }

        internal static GameObject FindPrefab(string path) => prefabs.TryGetValue(path, out var p) && !p.destroyed ? p : null;
        internal static IEnumerable<GameObject> PrefabsIn(string folder) =>
            prefabs.Where(kv => !kv.Value.destroyed && kv.Key.StartsWith(folder.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase)).Select(kv => kv.Value);

        /// <summary>Loads a scene now (the host's start); scripts use SceneManager.LoadScene.</summary>
        public static void LoadScene(string name) => LoadSceneNow(scenes.FindIndex(s => s.name == name));

        /// <summary>Runs one frame of dt seconds.</summary>
        public static void Step(float dt)
        {
            frame++;
            Time.deltaTime = dt;
            Time.time += dt;

            // Start, once, before the first Update; also for objects that Start itself creates.
            for (int pass = 0; pass < 10; pass++)
            {
                var pending = components.OfType<MonoBehaviour>().Where(b => !b.started && b.isActiveAndEnabled).ToList();
                if (pending.Count == 0) break;
                foreach (var b in pending)
                    if (!b.started && b.isActiveAndEnabled) { b.started = true; Send(b, "Start"); }
            }
            // Each frame this stub sends scripts only Start, Update and LateUpdate, while Unity
            // also sends FixedUpdate on its fixed-step loop.
            foreach (var b in components.OfType<MonoBehaviour>().Where(b => b.started).ToList())
                if (b.isActiveAndEnabled) Send(b, "Update");

            foreach (var inv in invokes.Where(i => i.time <= Time.time).ToList())
            {
                invokes.Remove(inv);
                // Step calls the method through Call, which returns without a word when the script
                // has no method of that name.
                if (inv.target) Call(inv.target, inv.method, null);
            }

            foreach (var co in coroutines.ToList())
                if (!co.done && co.yieldFrame < frame && Ready(co)) Resume(co);

            // Triggers are checked once per Step, after Update, Invoke and coroutines, while Unity
            // reports them from its fixed-step physics before Update.
            CheckTriggers();

            foreach (var b in components.OfType<MonoBehaviour>().Where(b => b.started).ToList())
                if (b.isActiveAndEnabled) Send(b, "LateUpdate");

            foreach (var co in coroutines.Where(c => c.waitingOn is WaitForEndOfFrame).ToList())
                if (!co.done) Resume(co);

            Input.EndFrame();
            foreach (var d in destroys.Where(d => d.time <= Time.time).ToList())
            {
                destroys.Remove(d);
                DestroyNow(d.target);
            }
            if (pendingScene is int index) { pendingScene = null; LoadSceneNow(index); }
        }

        /// <summary>Presses a key (held until Release); GetKeyDown is true for the frame that follows.</summary>
        public static void Press(KeyCode key) => Input.Press(key);
        public static void Release(KeyCode key) => Input.Release(key);

        /// <summary>Ends the run as Unity does: OnApplicationQuit to every script, PlayerPrefs written.</summary>
        public static void Quit()
        {
            foreach (var b in components.OfType<MonoBehaviour>().ToList())
                if (!b.destroyed && b.gameObject.activeInHierarchy) Send(b, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        /// <summary>Clears everything (tests): objects, scenes, prefabs, time, input.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToList()) if (go.transform.parent == null) DestroyNow(go);
            objects.Clear(); components.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear();
            scenes.Clear(); prefabs.Clear(); touching.Clear();
            pendingScene = null; activeSceneName = ""; activeSceneIndex = -1;
            Time.time = 0; Time.deltaTime = 1f / 60f;
            Input.Clear();
        }

        /// <summary>All live objects of a type, active ones or not (the host's screen and tests).</summary>
        public static IEnumerable<T> All<T>() => components.Where(c => !c.destroyed && !IsAsset(c.gameObject)).OfType<T>();

        // ---- objects ----

        internal static void Register(GameObject go)
        {
            go.sceneHandle = sceneHandle;
            objects.Add(go);
        }

        static bool IsAsset(GameObject go) => go.transform.root.gameObject.isAsset;

        internal static IEnumerable<T> FindObjects<T>() where T : Object
        {
            if (typeof(T) == typeof(GameObject))
                return objects.Where(g => g.activeInHierarchy).Cast<T>();
            return components.Where(c => !c.destroyed && c.gameObject.activeInHierarchy).OfType<T>();
        }

        internal static void ComponentAdded(Component c)
        {
            components.Add(c);
            if (loading == 0 && c is Behaviour b && c.gameObject.activeInHierarchy) Wake(b);
        }

        static void Wake(Behaviour b)
        {
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (b.enabledValue && !b.enableSent && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.enableSent = true;
                b.EngineEnabled();
                Send(b, "OnEnable");
            }
        }

        static void Disable(Behaviour b)
        {
            if (!b.enableSent) return;
            b.enableSent = false;
            Send(b, "OnDisable");
        }

        static void Activate(GameObject go)
        {
            foreach (var c in go.components.ToList())
                if (c is Behaviour b && !b.destroyed && go.activeInHierarchy) Wake(b);
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeInHierarchy) Activate(child.gameObject);
        }

        static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToList())
                if (c is Behaviour b)
                {
                    Disable(b);
                    if (b is MonoBehaviour m) StopCoroutines(m);
                }
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.activeSelfValue == value) return;
            bool was = go.activeInHierarchy;
            go.activeSelfValue = value;
            HierarchyChanged(go, was);
        }

        internal static void HierarchyChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (loading > 0 || now == wasActive) return;
            if (now) Activate(go); else Deactivate(go);
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            if (b.enabledValue == value) return;
            b.enabledValue = value;
            if (loading > 0 || b.destroyed || !b.gameObject.activeInHierarchy) return;
            if (value) Wake(b); else Disable(b);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null)) return;
            destroys.Add((obj, Time.time + t));
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                foreach (var g in go.Subtree(true).ToList())
                {
                    foreach (var c in g.components.ToList())
                        if (c is Behaviour b && b.awoken) Send(b, "OnDestroy");
                    foreach (var c in g.components) { c.destroyed = true; components.Remove(c); }
                    g.destroyed = true;
                    objects.Remove(g);
                }
                go.transform.parentValue?.children.Remove(go.transform);
                StopCoroutinesWhere(co => co.owner.destroyed);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
                if (c is Behaviour b)
                {
                    Disable(b);
                    if (b.awoken) Send(b, "OnDestroy");
                    if (b is MonoBehaviour m) StopCoroutines(m);
                }
                c.destroyed = true;
                components.Remove(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        // ---- scenes ----

        internal static void RequestScene(int index)
        {
            if (index < 0 || index >= scenes.Count) { Debug.LogError($"Scene with build index {index} couldn't be loaded."); return; }
            pendingScene = index;
        }

        internal static int SceneIndex(string name) => scenes.FindIndex(s => s.name == name);

        static void LoadSceneNow(int index)
        {
            if (index < 0) throw new ArgumentException("Scene not registered");
            foreach (var go in objects.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToList())
                DestroyNow(go);
            sceneHandle++;
            activeSceneIndex = index;
            activeSceneName = scenes[index].name;
            loading++;
            try { scenes[index].build(); }
            finally { loading--; }
            // As a loaded scene comes up: Awake and OnEnable for every active object, in order.
            foreach (var go in objects.Where(g => g.sceneHandle == sceneHandle && g.transform.parent == null).ToList())
                if (go.activeInHierarchy) Activate(go);
        }

        // ---- Instantiate ----

        internal static T Instantiate<T>(T original, Transform parent, bool worldPositionStays, (Vector3 pos, Quaternion rot)? at) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null) return (T)(object)CloneAsset(original);
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            loading++;
            GameObject clone;
            try
            {
                clone = CloneTree(sourceGo, map);
                clone.name = sourceGo.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component src) CopyFields(src, (Component)pair.Value, map);
                clone.isAsset = false;
                clone.activeSelfValue = sourceGo.activeSelf;
                var t = clone.transform;
                if (parent != null) t.SetParent(parent, false);
                if (at is (Vector3 p, Quaternion r)) { t.position = p; t.rotation = r; }
                else if (parent != null && worldPositionStays)
                {
                    t.position = sourceGo.transform.position;
                    t.rotation = sourceGo.transform.rotation;
                }
            }
            finally { loading--; }
            if (clone.activeInHierarchy) Activate(clone);
            return original is GameObject ? (T)(object)clone : (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            map[src] = go;
            map[src.transform] = go.transform;
            go.tag = src.tag;
            go.activeSelfValue = src.activeSelfValue;
            foreach (var c in src.Live.Where(c => !(c is Transform)))
            {
                var copy = go.AddComponent(c.GetType());
                map[c] = copy;
            }
            foreach (var child in src.transform.children)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.parentValue = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        static Object CloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static readonly HashSet<Type> engineBases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour) };

        // Copies the serialized state, pointing references inside the copied hierarchy at the copies.
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).enabledValue = sb.enabledValue;
            // Every instance field that is neither readonly nor NonSerialized is copied here,
            // private ones and dictionaries included. Unity's Instantiate copies only serialized
            // fields (public or SerializeField, of serializable types), so on a Unity clone the
            // other fields keep their initializer values.
            for (var type = src.GetType(); type != null && !engineBases.Contains(type); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)) f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList list when v.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in list) copy.Add(CopyValue(item, map));
                    return copy;
                case IDictionary dict:
                    var d = (IDictionary)Activator.CreateInstance(v.GetType());
                    foreach (DictionaryEntry e in dict) d[e.Key] = e.Value;
                    return d;
                default: return v;
            }
        }

        // ---- messages ----

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var mi)) return mi;
            for (var t = type; t != null && !engineBases.Contains(t); t = t.BaseType)
            {
                mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                if (mi != null) break;
            }
            return methods[(type, name)] = mi;
        }

        internal static void Send(Behaviour b, string message, object arg = null)
        {
            if (b.destroyed) return;
            Call(b, message, arg);
        }

        static void Call(Behaviour b, string name, object arg)
        {
            var mi = Find(b.GetType(), name);
            if (mi == null) return;
            try
            {
                var result = mi.Invoke(b, mi.GetParameters().Length == 1 ? new[] { arg } : null);
                // Only Start may run as a coroutine here. Another message written as an iterator,
                // such as OnTriggerEnter2D, is called, but its body never runs, whereas Unity runs
                // such a message as a coroutine.
                if (result is IEnumerator e && b is MonoBehaviour m && name == "Start") StartCoroutine(m, e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
        }

        // ---- coroutines and Invoke ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(co);
            Resume(co);
            return co;
        }

        static bool Ready(Coroutine co) => co.waitingOn switch
        {
            null => true,
            WaitForSeconds _ => Time.time >= co.resumeTime,
            WaitForEndOfFrame _ => false,
            Coroutine other => other.done,
            AsyncOperation op => op.isDone,
            _ => true,
        };

        static void Resume(Coroutine co)
        {
            while (!co.done)
            {
                bool more;
                try { more = co.routine.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); more = false; }
                if (co.done) return;
                if (!more) { Finish(co); return; }
                var y = co.routine.Current;
                co.yieldFrame = frame;
                if (y is IEnumerator nested)
                {
                    var child = co.owner.gameObject.activeInHierarchy ? StartCoroutine(co.owner, nested) : null;
                    co.waitingOn = child;
                    if (child == null || child.done) continue;
                    return;
                }
                co.waitingOn = y;
                if (y is WaitForSeconds w) co.resumeTime = Time.time + w.seconds;
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            coroutines.Remove(co);
            foreach (var waiter in coroutines.Where(c => c.waitingOn == co).ToList())
                if (!waiter.done) Resume(waiter);
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co == null || co.done) return;
            co.done = true;
            coroutines.Remove(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner) => StopCoroutinesWhere(co => co.owner == (object)owner);

        static void StopCoroutinesWhere(Func<Coroutine, bool> which)
        {
            foreach (var co in coroutines.Where(which).ToList()) StopCoroutine(co);
        }

        internal static void Invoke(MonoBehaviour target, string method, float delay) => invokes.Add((target, method, Time.time + delay));

        // ---- physics (2D triggers) ----

        static void CheckTriggers()
        {
            // Any two active, enabled Collider2D whose bounds boxes overlap count as touching, and
            // only OnTriggerEnter2D is sent. Unity also needs one of them to be a trigger and one
            // to have a Rigidbody2D, tests the real shapes rather than the boxes, and sends
            // OnTriggerStay2D and OnTriggerExit2D too.
            var cols = components.OfType<Collider2D>().Where(c => c.isActiveAndEnabled).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    if (!cols[i].bounds.Intersects(cols[j].bounds)) continue;
                    var pair = (cols[i], cols[j]);
                    now.Add(pair);
                    if (touching.Contains(pair)) continue;
                    foreach (var b in cols[i].gameObject.components.OfType<MonoBehaviour>().ToList()) Send(b, "OnTriggerEnter2D", cols[j]);
                    foreach (var b in cols[j].gameObject.components.OfType<MonoBehaviour>().ToList()) Send(b, "OnTriggerEnter2D", cols[i]);
                }
            touching.Clear();
            touching.UnionWith(now);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Both values are set only by Engine.Step from its dt argument, so game time moves only as
        /// the host steps it. Unity derives them from the measured frame time.
        /// </summary>
        public static float deltaTime { get; internal set; } = 1f / 60f;
    }

    /// <summary>
    /// Only these seven keys exist in this stub; their numbers are the ones Unity uses.
    /// </summary>
    public enum KeyCode { None = 0, Return = 13, Space = 32, A = 97, D = 100, S = 115, W = 119 }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        internal static void Press(KeyCode key) { if (held.Add(key)) down.Add(key); }
        internal static void Release(KeyCode key) => held.Remove(key);
        internal static void EndFrame() => down.Clear();
        internal static void Clear() { held.Clear(); down.Clear(); }
    }
}
