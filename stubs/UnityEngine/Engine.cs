// The stand-in's host API (Unity has no such class): Frame() runs one engine frame for a host program, like Unity's player loop; LevelLoaded
// tells the host that a level has loaded, so that it builds what the level's scene holds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Animator> animators = new List<Animator>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		internal static int suspend;
		static AsyncOperation levelOp;
		static string levelName;
		static bool levelAdditive;
		static bool endOfFrame;
		internal static float levelLoadTime;
		// Raised when a level has loaded, with its name (there are no scene files).
		public static event Action<string> LevelLoaded;

		// Advances Time by deltaTime seconds, then runs Start (first frame of a script), FixedUpdate (one physics step a frame, the animators' root motion after it), Update, Invoke, coroutines, LateUpdate, end-of-frame coroutines, Destroy and level loads.
		public static void Frame(float deltaTime = 1f / 60f) {
			Time.frameCount++;
			Time.realtimeSinceStartup += deltaTime;
			Time.unscaledDeltaTime = deltaTime;
			Time.deltaTime = deltaTime * Time.timeScale;
			Time.time += Time.deltaTime;
			MonoBehaviour[] live = behaviours.ToArray();
			foreach (MonoBehaviour mb in live) if (mb.live && !mb.started) { mb.started = true; Message(mb, "Start"); }
			// Unity runs FixedUpdate on its fixed timestep, zero or several times a frame; here it
			// runs once each frame, so anything it moves follows the frame rate.
			foreach (MonoBehaviour mb in live) if (mb.live && mb.started) Message(mb, "FixedUpdate");
			foreach (Animator a in animators.ToArray()) if (a.isActiveAndEnabled) a.Step();
			foreach (MonoBehaviour mb in live) if (mb.live && mb.started) Message(mb, "Update");
			foreach (Invocation i in invokes.ToArray()) {
				if (i.at > Time.time || !invokes.Contains(i)) continue;
				invokes.Remove(i);
				if (i.mb) Call(i.mb, i.method, null, false);
			}
			StepCoroutines();
			foreach (MonoBehaviour mb in live) if (mb.live && mb.started) Message(mb, "LateUpdate");
			endOfFrame = true;
			StepCoroutines();
			endOfFrame = false;
			foreach (var d in destroyQueue.ToArray()) if (d.Value <= Time.time) { destroyQueue.Remove(d); if (d.Key) DestroyNow(d.Key); }
			if (levelOp != null && levelOp.allowSceneActivation) FinishLevelLoad();
		}

		internal static Component Create(Type type, GameObject go) {
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = go;
			if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
			if (c is Animator) animators.Add((Animator)c);
			return c;
		}
		internal static void Added(Component c) { if (suspend == 0 && c is MonoBehaviour) Sync((MonoBehaviour)c); }
		internal static void Sync(GameObject go) {
			if (suspend == 0) foreach (GameObject g in Tree(go)) foreach (Component c in g.components.ToArray()) if (c is MonoBehaviour) Sync((MonoBehaviour)c);
		}
		// Awake once the object is active; OnEnable/OnDisable when "active and enabled" changes; deactivation stops the coroutines.
		static void Sync(MonoBehaviour mb) {
			if (mb.destroyed) return;
			if (!mb.awoken && mb.gameObject.activeInHierarchy) { mb.awoken = true; Message(mb, "Awake"); }
			bool run = mb.awoken && mb.isActiveAndEnabled;
			if (run != mb.live) { mb.live = run; Message(mb, run ? "OnEnable" : "OnDisable"); }
			if (!mb.gameObject.activeInHierarchy) StopCoroutines(mb, null);
		}
		static List<GameObject> Tree(GameObject go) {
			List<GameObject> l = new List<GameObject> { go };
			for (int i = 0; i < l.Count; i++) foreach (Transform t in l[i].transform.children) l.Add(t.gameObject);
			return l;
		}

		internal static void QueueDestroy(Object obj, float at) { destroyQueue.Add(new KeyValuePair<Object, float>(obj, at)); }
		internal static void DestroyNow(Object obj) {
			GameObject go = obj as GameObject;
			if (go != null) {
				List<GameObject> tree = Tree(go);
				foreach (GameObject g in tree) foreach (Component c in g.components.ToArray()) DestroyComponent(c);
				foreach (GameObject g in tree) { g.destroyed = true; gameObjects.Remove(g); }
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
			} else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted.");
			else if (obj is Component) { DestroyComponent((Component)obj); ((Component)obj).gameObject.components.Remove((Component)obj); }
			else obj.destroyed = true;
		}
		static void DestroyComponent(Component c) {
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) {
				if (mb.live) { mb.live = false; Message(mb, "OnDisable"); }
				if (mb.awoken) Message(mb, "OnDestroy");
				StopCoroutines(mb, null);
				CancelInvoke(mb, null);
				behaviours.Remove(mb);
			}
			if (c is Animator) animators.Remove((Animator)c);
			c.destroyed = true;
		}

		internal static Object[] FindComponents(Type type) {
			List<Object> l = new List<Object>();
			foreach (GameObject g in gameObjects) if (g.activeInHierarchy) foreach (Component c in g.components) if (type.IsInstanceOfType(c)) l.Add(c);
			return l.ToArray();
		}

		// Unity loads a level at the end of the frame: the old level's objects go (not those kept by DontDestroyOnLoad) unless it is additive.
		internal static AsyncOperation LoadLevel(string name, bool additive) {
			// An async load finishes at the end of a frame just like LoadLevel, with none of the
			// loading over several frames that Unity does.
			levelOp = new AsyncOperation(); levelName = name; levelAdditive = additive;
			return levelOp;
		}
		static void FinishLevelLoad() {
			AsyncOperation op = levelOp;
			levelOp = null;
			if (!levelAdditive) foreach (GameObject g in gameObjects.ToArray()) if (g && g.transform.parent == null && !g.keep) DestroyNow(g);
			levelLoadTime = Time.time;
			Application.loadedLevelName = levelName;
			// Scripts get no OnLevelWasLoaded message, which Unity 4 sends to active scripts after
			// a load; the load is announced only through this event.
			if (LevelLoaded != null) LevelLoaded(levelName);
			op.isDone = true;
		}

		// Instantiate: copies the object graph (GameObjects, components with their serialized fields, children); references inside the graph point to the copies.
		internal static Object Clone(Object original, Vector3? position = null, Quaternion rotation = default(Quaternion)) {
			if (!(original is GameObject || original is Component)) { Object o = original.Copy(); o.name += "(Clone)"; return o; }
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy;
			suspend++;
			try {
				copy = CopyTree(src, map);
				foreach (var kv in map) if (kv.Key is Component && !(kv.Key is Transform)) CopyFields((Component)kv.Key, (Component)kv.Value, map);
			} finally { suspend--; }
			copy.name = src.name + "(Clone)";
			if (position.HasValue) { copy.transform.position = position.Value; copy.transform.rotation = rotation; }
			Sync(copy);
			return map[original];
		}
		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map) {
			GameObject g = new GameObject(src.name) { tag = src.tag, layer = src.layer };
			g.SetActiveRaw(src.activeSelf);
			map[src] = g; map[src.transform] = g.transform;
			g.transform.localPosition = src.transform.localPosition; g.transform.localRotation = src.transform.localRotation; g.transform.localScale = src.transform.localScale;
			foreach (Component c in src.components) if (!(c is Transform)) g.components.Add((Component)(map[c] = Create(c.GetType(), g)));
			foreach (Transform t in src.transform.children) CopyTree(t.gameObject, map).transform.SetParentRaw(g.transform);
			return g;
		}
		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map) {
			if (src is Behaviour) ((Behaviour)dst)._enabled = ((Behaviour)src)._enabled;
			Assembly own = typeof(Object).Assembly;
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((t.Assembly == own || f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly)
						f.SetValue(dst, Remap(f.GetValue(src), map));
		}
		static object Remap(object v, Dictionary<Object, Object> map) {
			Object o = v as Object;
			Object r;
			if (!ReferenceEquals(o, null)) return map.TryGetValue(o, out r) ? r : o;
			Array a = v as Array;
			if (a != null) {
				a = (Array)a.Clone();
				if (a.Rank == 1 && typeof(Object).IsAssignableFrom(a.GetType().GetElementType())) for (int i = 0; i < a.Length; i++) a.SetValue(Remap(a.GetValue(i), map), i);
				return a;
			}
			// Only arrays and List<T> are rebuilt; any other reference, such as an instance of a
			// serializable class or a dictionary, stays shared between original and copy, whereas
			// Unity's serializer gives the copy its own serializable class instances.
			if (v != null && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
				IList n = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in (IList)v) n.Add(Remap(e, map));
				return n;
			}
			return v;
		}

		// Messages by name, as Unity calls them on scripts (private or public; 0 or 1 parameter); a returned IEnumerator runs as a coroutine.
		static MethodInfo Find(Type type, string name) {
			string key = type.FullName + ":" + name;
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length <= 1 && (m == null || mi.GetParameters().Length == 0)) m = mi;
			return methods[key] = m;
		}
		static void Message(MonoBehaviour mb, string name) { if (Find(mb.GetType(), name) != null) Call(mb, name, null, false); }
		internal static object Call(MonoBehaviour mb, string name, object value, bool forCoroutine) {
			MethodInfo m = Find(mb.GetType(), name);
			if (m == null) { Debug.LogError("Trying to call method " + mb.GetType().Name + "." + name + " that does not exist."); return null; }
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new object[] { value == null && ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : value };
			object result;
			try { result = m.Invoke(mb, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
			if (!forCoroutine && result is IEnumerator && mb.gameObject.activeInHierarchy) StartCoroutine(mb, (IEnumerator)result, null);
			return result;
		}
		internal static bool Send(GameObject go, string name, object value) {
			bool got = false;
			if (go.activeInHierarchy) foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour && c && Find(c.GetType(), name) != null) { got = true; Call((MonoBehaviour)c, name, value, false); }
			return got;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string method) {
			Coroutine c = new Coroutine { owner = mb, routine = routine, method = method };
			coroutines.Add(c);
			Advance(c);
			return c;
		}
		static void Advance(Coroutine c) {
			while (true) {
				bool more;
				try { more = c.routine.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); more = false; }
				if (!more) { c.done = true; coroutines.Remove(c); if (c.waiter != null && !c.waiter.done) Advance(c.waiter); return; }
				object y = c.routine.Current;
				if (y is IEnumerator) y = StartCoroutine(c.owner, (IEnumerator)y, null);
				Coroutine sub = y as Coroutine;
				if (sub != null) { if (sub.done) continue; sub.waiter = c; }
				c.wait = y; c.frame = Time.frameCount; c.atEnd = endOfFrame;
				if (y is WaitForSeconds) c.until = Time.time + ((WaitForSeconds)y).seconds;
				return;
			}
		}
		static void StepCoroutines() {
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.done) continue;
				object w = c.wait;
				bool ready;
				if (w is WaitForEndOfFrame) ready = endOfFrame && !(c.atEnd && c.frame == Time.frameCount);
				else if (endOfFrame || w is Coroutine || c.frame == Time.frameCount) ready = false;
				else if (w is WaitForSeconds) ready = Time.time >= c.until;
				else ready = !(w is AsyncOperation) || ((AsyncOperation)w).isDone;
				if (ready) Advance(c);
			}
		}
		internal static void StopCoroutines(MonoBehaviour mb, string method) {
			foreach (Coroutine c in coroutines.ToArray()) if (c.owner == (object)mb && (method == null || c.method == method)) { c.done = true; coroutines.Remove(c); }
		}

		class Invocation { public MonoBehaviour mb; public string method; public float at; }
		internal static void Invoke(MonoBehaviour mb, string method, float time) { invokes.Add(new Invocation { mb = mb, method = method, at = Time.time + time }); }
		internal static void CancelInvoke(MonoBehaviour mb, string method) { invokes.RemoveAll(i => i.mb == (object)mb && (method == null || i.method == method)); }
	}

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string method;
		internal object wait;
		internal Coroutine waiter;
		internal bool done, atEnd;
		internal int frame;
		internal float until;
	}
}
