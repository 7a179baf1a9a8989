// Stand-in for Unity's Resources and AssetBundle (Unity 4 API): there are no built-in assets here, so loads find nothing.
using System;
using System.IO;

namespace UnityEngine {
	public static class Resources {
		public static Object Load(string path) { return null; }
		public static Object Load(string path, Type systemTypeInstance) { return null; }
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
	}

	public class AssetBundle : Object {
		public static AssetBundle CreateFromFile(string path) { return File.Exists(path) ? new AssetBundle { name = Path.GetFileName(path) } : null; }
		public Object Load(string name) { return null; }
		public void Unload(bool unloadAllLoadedObjects) { destroyed = true; }
	}
}
