/*
 * Lowers or raises the main camera's per-layer cull distances to keep the frame rate within a
 * band. A coroutine measures the frame rate over each interval and, below lowerFPS or above
 * upperFPS, calls modifyLayers to step the listed layers' distances by their FloatListAdaption
 * settings.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdaptLayerPerformance : MonoBehaviour
{
	public Camera camToAdapt;
	public float measureInterval=1.0f;
	
	public int lowerFPS=15;
	public int upperFPS=30;
	public FloatListAdaption[] layerDistance;

	void OnEnable()
	{
		StartCoroutine(AdaptLayerDistances());
	}

	/// <summary>
	/// Runs until the component is disabled. It does not test the camera until after the first
	/// wait.
	/// </summary>
	IEnumerator AdaptLayerDistances()
	{
		while (true) {
			
			int lastFrameCount = Time.frameCount;
			float lastTime = Time.realtimeSinceStartup;

			// WaitForSeconds uses scaled time, but the span is measured in real time, so the fps
			// stays correct when timeScale changes.
			yield return new WaitForSeconds(measureInterval);
			
			// disabled?
			if (!enabled)
				yield break;

			// measure fps
			float timeSpan = Time.realtimeSinceStartup - lastTime;
			int frameCount = Time.frameCount - lastFrameCount;

			// adapt the layer culling distances
			if(camToAdapt==null)
			{
				camToAdapt=Camera.main;
				if(camToAdapt==null)
				{
					continue ;
				}
			}
			// Example: 45 frames over 1.5 s gives 30 fps, which is not above upperFPS=30, so
			// nothing changes.
			float fps = frameCount / timeSpan;
			if (fps < lowerFPS) {
				modifyLayers(false);
			} else if (fps > upperFPS) {
				modifyLayers(true);
			}
		}
	}
	[System.Serializable]
	public class FloatListAdaption
	{
		public bool active=true;
		public float min=0;
		public float max=1.0f;
		public float step=0.05f;
		public string[] list;
		
		/// <summary>
		/// A distance of 0 is first treated as max. Example: 0, decrease, max=1, step=0.05 gives
		/// 0.95.
		/// </summary>
		public float calc(float cval, bool enhance)
		{
			if(!active)
				return cval;
			if(cval == 0)
				cval=max;
			if(enhance)
				cval+=step;
			else
				cval-=step;
			return Mathf.Clamp(cval, min, max);
		}
	}
	/// <summary>
	/// Assigning layers back to the camera is what applies the new values.
	/// </summary>
	void modifyLayers(bool enhance)
	{
		float [] layers=camToAdapt.layerCullDistances;
		
		foreach(FloatListAdaption fa in layerDistance)
		{
			if(fa.active)
			{
				foreach(string name in fa.list)
				{
					// Names that match no layer give -1 and are skipped.
					int layer=LayerMask.NameToLayer(name);
					if(layer<0)
						continue;
					float val=fa.calc(layers[layer], enhance);
					layers[layer]=val;
				}
			}
		}

		camToAdapt.layerCullDistances=layers;
	}
}
