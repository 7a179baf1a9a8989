// Stand-in for the iTween editor add-ons iTweenPath (named node paths) and iTweenEvent (a tween set up by values): a path tween jumps to its end.
using System.Collections.Generic;
using UnityEngine;

public class iTweenPath : MonoBehaviour
{
	static readonly Dictionary<string, iTweenPath> paths = new Dictionary<string, iTweenPath>();
	public string pathName = "";
	public List<Vector3> nodes = new List<Vector3>();
	public int nodeCount { get { return nodes.Count; } }

	internal static iTweenPath Find(string name)
	{
		iTweenPath p;
		return name != null && paths.TryGetValue(name, out p) && p != null ? p : null;
	}

	void Awake() { paths[pathName] = this; }
	void OnDestroy() { if (Find(pathName) == this) paths.Remove(pathName); }
}

public class iTweenEvent : MonoBehaviour
{
	Dictionary<string, object> values;
	public Dictionary<string, object> Values { get { return values ?? (values = new Dictionary<string, object>()); } }
	bool pending;

	// Moves to the end of the named path at once; "oncomplete" is sent on the next Update.
	public void Play()
	{
		object name;
		iTweenPath p = Values.TryGetValue("path", out name) ? iTweenPath.Find(name as string) : null;
		if (p != null && p.nodeCount > 0) transform.position = p.nodes[p.nodeCount - 1];
		pending = true;
	}

	public void Stop() { pending = false; }

	void Update()
	{
		if (!pending) return;
		pending = false;
		object method, target;
		if (!Values.TryGetValue("oncomplete", out method) || !(method is string)) return;
		GameObject go = Values.TryGetValue("oncompletetarget", out target) && target is GameObject ? (GameObject)target : gameObject;
		go.SendMessage((string)method, Values.ContainsKey("oncompleteparams") ? Values["oncompleteparams"] : null, SendMessageOptions.DontRequireReceiver);
	}
}
