/*
 * Loads a battle effect prefab by name and returns a new instance of it. The uncompressed asset
 * bundle is tried first, but only when the content info lists the name. Otherwise the prefab comes
 * from Resources under "battle/effect/". If neither source yields a GameObject, RPGException is
 * thrown.
 */
using UnityEngine;
using PRIVIVAN.Model;

public static class BattleEffectManager {
	private static Logger log = new Logger(typeof(BattleEffectManager));

	public static GameObject getEffect(string effectName) {
		string path = "battle/effect/" + effectName;
		GameObject go = null;
		if(ContentInfoLoader.Instance.IsAssetInAssetBundle(effectName, AssetType.Other)) {
			log.DebugJG("Loading asset '"+ effectName +"' from assetbundle started.");
			go = MCP.mInst.LoadAssetFromUncompressed(effectName,AssetType.Other) as GameObject;
			log.DebugJG("Loading asset from assetbundle finished.");
			if(go == null) {
				log.DebugJG("Failed to load effect from asset bundle. Make sure the effect is placed in an uncompressed asset bundle.");
			}
			// The temporary bundle is unloaded whether or not the load succeeded.
			MCP.mInst.UnloadTempAssetBundle();
		}
		if (go == null) {
			// A null result from the bundle also falls through to this Resources path.
			go = Resources.Load(path, typeof(GameObject)) as GameObject;
		}

		if(go==null) {
			Debug.Log("Failed loading effect "+effectName);
			throw new RPGException("Failed loading Effect "+effectName+" from resources, Effect unknown");
		}
		return GameObject.Instantiate(go) as GameObject;
	}
}
