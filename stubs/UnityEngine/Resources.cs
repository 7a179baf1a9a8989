// Stand-in for Unity's Resources and AssetBundle (Unity 4 API): there is no art here, so a load gives a blank placeholder of the asked type,
// a prefab when no type is asked: a blank GameObject kept out of the scene, as a prefab is, or a blank texture, material, clip, ...
// A prefab's scripts are not art: the host says what the prefabs in a folder hold (Resources.prefabs, the stand-in's host API).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
	public static class Resources {
		// By folder ("battle/"): fills a prefab of that folder with its scripts; they sleep (no Awake) until the prefab is instantiated.
		public static readonly Dictionary<string, Action<GameObject>> prefabs = new Dictionary<string, Action<GameObject>>();
		public static Object Load(string path) { return Load(path, typeof(GameObject)); }
		public static Object Load(string path, Type systemTypeInstance) {
			string name = Path.GetFileName(path);
			if (systemTypeInstance == typeof(GameObject)) {
				GameObject go = new GameObject(name);
				Engine.gameObjects.Remove(go);
				Action<GameObject> fill;
				if (prefabs.TryGetValue(path.Substring(0, path.LastIndexOf('/') + 1), out fill)) { Engine.suspend++; try { fill(go); } finally { Engine.suspend--; } }
				return go;
			}
			Object o = (Object)Activator.CreateInstance(systemTypeInstance, true);
			o.name = name;
			return o;
		}
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
	}

	public class AssetBundle : Object {
		public static AssetBundle CreateFromFile(string path) { return File.Exists(path) ? new AssetBundle { name = Path.GetFileName(path) } : null; }
		public Object Load(string name) { return Resources.Load(name); }
		public void Unload(bool unloadAllLoadedObjects) { destroyed = true; }
	}
}
