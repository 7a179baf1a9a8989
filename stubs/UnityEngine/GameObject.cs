// Stand-in for Unity's GameObject: a named node holding components, with its Transform in the scene tree.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool keep;
		bool _active = true;
		public Transform transform { get; private set; }
		public int layer;
		public string tag = "Untagged";
		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			this.name = name;
			Engine.gameObjects.Add(this);
			transform = AddComponent<Transform>();
		}
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return _active; } }
		public bool activeInHierarchy { get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public void SetActive(bool value) {
			if (value == _active) return;
			_active = value;
			Engine.Sync(this);
		}
		internal void SetActiveRaw(bool value) { _active = value; }
		public Component AddComponent(Type type) {
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 }) if (t != null && GetComponent(t) == null) AddComponent(t);
			Component c = Engine.Create(type, this);
			components.Add(c);
			Engine.Added(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component GetComponent(Type type) { foreach (Component c in components) if (type.IsInstanceOfType(c) && c) return c; return null; }
		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public T[] GetComponents<T>() where T : Component { return Collect<T>(false, true, false).ToArray(); }
		public T GetComponentInChildren<T>() where T : Component { List<T> l = Collect<T>(true, false, true); return l.Count > 0 ? l[0] : null; }
		public T[] GetComponentsInChildren<T>() where T : Component { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return Collect<T>(true, includeInactive, false).ToArray(); }
		List<T> Collect<T>(bool children, bool inactive, bool first) where T : Component {
			List<T> l = new List<T>();
			Collect(l, children, inactive, first);
			return l;
		}
		void Collect<T>(List<T> l, bool children, bool inactive, bool first) where T : Component {
			if (!inactive && !activeInHierarchy && children) return;
			foreach (Component c in components) if (c is T && c) { l.Add((T)c); if (first) return; }
			if (children) foreach (Transform t in transform.children) { t.gameObject.Collect(l, true, inactive, first); if (first && l.Count > 0) return; }
		}
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) {
			if (!Engine.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			bool got = false;
			for (Transform t = transform; t != null; t = t.parent) got |= Engine.Send(t.gameObject, methodName, value);
			if (!got && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) {
			bool got = false;
			foreach (Transform t in GetComponentsInChildren<Transform>()) got |= Engine.Send(t.gameObject, methodName, parameter);
			if (!got && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		// A name, or a path "a/b" through the tree; a leading "/" starts at a root object. Active objects only.
		public static GameObject Find(string name) {
			string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
			foreach (GameObject go in Engine.gameObjects.ToArray()) {
				if (go.name != parts[0] || !go.activeInHierarchy || name.StartsWith("/") && go.transform.parent != null) continue;
				Transform t = parts.Length > 1 ? go.transform.Find(parts[1]) : go.transform;
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}
		public static GameObject FindWithTag(string tag) { GameObject[] a = FindGameObjectsWithTag(tag); return a.Length > 0 ? a[0] : null; }
		public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
		/// <summary>
		/// A tag that is not defined gives an empty array here, so FindWithTag gives null; Unity
		/// throws for an undefined tag.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.gameObjects.FindAll(g => g.tag == tag && g.activeInHierarchy).ToArray(); }
	}
}
