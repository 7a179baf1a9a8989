/*
 * Trades terrain detail against frame rate. A coroutine compares the frame rate over each interval
 * with lowerFPS and upperFPS and calls modifyTerrain. That method lowers or raises detail density,
 * full-LOD tree count and detail distance by their step, each clamped to its own min and max.
 * Settings marked inactive are left alone.
 */
using UnityEngine;
using System.Collections;

public class AdaptTerrainPerformance : MonoBehaviour
{
	public Terrain terrain;
	public float measureInterval=1.0f;
	
	public int lowerFPS=15;
	public int upperFPS=30;
	public IntValueAdaption maxMeshTrees;
	public FloatValueAdaption detailDistance;
	public FloatValueAdaption detailDensity;
	
	void OnEnable()
	{
		StartCoroutine(AdaptTerrain());
	}

	IEnumerator AdaptTerrain()
	{
		while (true) {
			
			// sample time and frame count to calculate the fps later
			int lastFrameCount = Time.frameCount;
			float lastTime = Time.realtimeSinceStartup;

			// wait for a small interval
			yield return new WaitForSeconds(measureInterval);
			
			// disabled?
			if (!enabled)
				break;

			// measure fps
			float timeSpan = Time.realtimeSinceStartup - lastTime;
			int frameCount = Time.frameCount - lastFrameCount;

			// adapt the terrain settings
			float fps = frameCount / timeSpan;
			if (fps < lowerFPS) {
				modifyTerrain(false);
			} else if (fps > upperFPS) {
				modifyTerrain(true);
			}
		}
	}
	[System.Serializable]
	public class IntValueAdaption
	{
		public bool active=true;
		public int min=0;
		public int max=100;
		public int step=10;
		
		/// <summary>
		/// Example: a count of 95 with step 10, raised, gives 105, which is clamped to max 100.
		/// </summary>
		public int calc(int cval, bool enhance)
		{
			if(!active)
				return cval;
			if(enhance)
				cval+=step;
			else
				cval-=step;
			return Mathf.Clamp(cval, min, max);
		}
	}
	[System.Serializable]
	public class FloatValueAdaption
	{
		public bool active=true;
		public float min=0;
		public float max=1.0f;
		public float step=0.05f;
		
		public float calc(float cval, bool enhance)
		{
			if(!active)
				return cval;
			if(enhance)
				cval+=step;
			else
				cval-=step;
			return Mathf.Clamp(cval, min, max);
		}
	}
	/// <summary>
	/// With enhance true all active settings go up one step, and with false they go down one step.
	/// </summary>
	void modifyTerrain(bool enhance)
	{
		if( detailDensity.active)
		{
			terrain.detailObjectDensity=detailDensity.calc(terrain.detailObjectDensity, enhance);
		}
		if( maxMeshTrees.active)
		{
			terrain.treeMaximumFullLODCount=maxMeshTrees.calc(terrain.treeMaximumFullLODCount, enhance);
		}
		if( detailDistance.active)
		{
			terrain.detailObjectDistance=detailDistance.calc(terrain.detailObjectDistance, enhance);
		}
	}
}
