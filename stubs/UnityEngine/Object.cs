// Stand-in for Unity's Object: the base of engine objects; a destroyed object is false and == null, as in Unity.
namespace UnityEngine {
	public class Object {
		internal bool destroyed;
		string _name = "";
		public virtual string name { get { return _name; } set { _name = value; } }
		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static bool operator ==(Object a, Object b) {
			if (ReferenceEquals(a, b)) return true;
			if (ReferenceEquals(b, null) || b.destroyed) return !a;
			return ReferenceEquals(a, null) || a.destroyed ? !b : false;
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (obj) Engine.QueueDestroy(obj, Time.time + t); }
		public static void DestroyImmediate(Object obj) { if (obj) Engine.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target is Component ? ((Component)target).gameObject : target as GameObject;
			if (go) go.transform.root.gameObject.keep = true;
		}
		public static Object Instantiate(Object original) { return Engine.Clone(original); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Clone(original, position, rotation); }
		internal Object Copy() { return (Object)MemberwiseClone(); }
	}
}
