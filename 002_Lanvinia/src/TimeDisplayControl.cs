/*
 * Colours and lights the day-night sky from ctime, a fraction of the day where 0 and 1 are
 * midnight. The static setDayTime writes ctime into the instance registered in Start and
 * recomputes everything at once, but only while that object is active. Horizon, background and
 * ambient colours blend through night, morning, midday, dusk and back to night between fixed
 * fractions, and sun and moon lights, their angles and the visible sphere follow the same
 * thresholds.
 */
using UnityEngine;
using System.Collections;
using PRIVIVAN;
using System.IO;
using PRIVIVAN.Model;

public class TimeDisplayControl : MonoBehaviour {
	public Color horizonMorning;
	public Color horizonDay;
	public Color horizonDusk;
	public Color horizonNight;
	public Color backgroundMorningColor;
	public Color backgroundMiddayColor;
	public Color backgroundDuskColor;
	public Color backgroundNightColor;

	public Color MorningAmbientLight;
	public Color MiddayAmbientLight;
	public Color DuskAmbientLight;
	public Color NightAmbientLight;

	public float moonMaxIntensity = 0.4f;
	public float sunMaxIntensity = 1;
	public float normalRenderInterval = 3;
	public float fastRenderInterval = 0.25f;

	public GameObject HorizonObj;
	public GameObject sunLightObj;
	public GameObject moonLightObj;
	public GameObject sunSphereParent;
	public GameObject moonSphereParent;
	public GameObject allparent;
	public Camera cam;
	public float ctime;

	private Color sunlight;
	private Color horizon;
	private Color bg;
	public float lastRender;
	public static TimeDisplayControl mInst;
	
	private CameraRenderSettings crs;

	void Start() {
		mInst = this;
		crs = GetComponent<CameraRenderSettings>();
	}

	/// <summary>
	/// Colour phases: full night at ≤0.2 or ≥0.85, then blends Night→Morning up to 0.33,
	/// Morning→Midday up to 0.5, Midday→Dusk up to 0.7 and Dusk→Night up to 0.85; for example ctime
	/// 0.265 gives thr = 0.065 / 0.13 = 0.5, halfway between night and morning.
	/// </summary>
	private void updatePosition() {
		float morning = 0.33f;
		float noon = 0.5f;
		float dusk = 0.7f;
		float thr;
		float small = 0.2f;
		float big = 0.85f;

		if (ctime <= small || ctime >= big) {
			sunlight = NightAmbientLight;
			horizon = horizonNight;
			bg = backgroundNightColor;
		} else if (ctime < morning) {
			thr = (ctime - small) / (morning - small);
			sunlight = Color.Lerp(NightAmbientLight, MorningAmbientLight, thr);
			horizon = Color.Lerp(horizonNight, horizonMorning, thr);
			bg = Color.Lerp(backgroundNightColor, backgroundMorningColor, thr);
		} else if (ctime < noon) {
			thr = (ctime - morning) / (noon - morning);
			sunlight = Color.Lerp(MorningAmbientLight, MiddayAmbientLight, thr);
			horizon = Color.Lerp(horizonMorning, horizonDay, thr);
			bg = Color.Lerp(backgroundMorningColor, backgroundMiddayColor, thr);
		} else if (ctime < dusk) {
			thr = (ctime - noon) / (dusk - noon);
			sunlight = Color.Lerp(MiddayAmbientLight, DuskAmbientLight, thr);
			horizon = Color.Lerp(horizonDay, horizonDusk, thr);
			bg = Color.Lerp(backgroundMiddayColor, backgroundDuskColor, thr);
		} else if(ctime < big) {
			thr = (ctime - dusk) / (big - dusk);
			sunlight = Color.Lerp(DuskAmbientLight, NightAmbientLight, thr);
			horizon = Color.Lerp(horizonDusk, horizonNight, thr);
			bg = Color.Lerp(backgroundDuskColor, backgroundNightColor, thr);
		}
		HorizonObj.renderer.material.color = horizon;
		cam.backgroundColor = bg;
		// The CameraRenderSettings component is optional; without it only the camera background is
		// set.
		if (crs!=null) {
			crs.ambientLight = bg;
		}
		//light dimming
		if (ctime < small) {
			sunLightObj.light.intensity = 0;
		} else if(ctime < morning) {
			sunLightObj.light.intensity = Mathf.Lerp(0, sunMaxIntensity / 3f, (ctime - small) / (morning - small));
		} else if(ctime < 0.4f) {
			sunLightObj.light.intensity = sunMaxIntensity / 3f + Mathf.Lerp(0, sunMaxIntensity / 3f * 2, (ctime - morning) / (0.4f - morning));
		} else if (ctime < 0.6f) {
			sunLightObj.light.intensity = sunMaxIntensity;
		} else if (ctime < dusk) {
			sunLightObj.light.intensity = sunMaxIntensity / 3f + Mathf.Lerp(sunMaxIntensity / 3f * 2, 0, (ctime - 0.6f)/ (dusk - 0.6f));
		} else if (ctime < big) {
			// The blend runs backwards from dusk to big: a third of the maximum at 0.7, down to 0
			// at 0.85.
			sunLightObj.light.intensity = Mathf.Lerp(0, sunMaxIntensity / 3f, (ctime - big) / (dusk - big));
		}
		sunLightObj.light.color = sunlight;

		//sun position
		var rot = Quaternion.identity;
		// Mathf.Lerp clamps its factor, so the sun stays at 180° before morning and at 0° after
		// dusk.
		rot.eulerAngles = new Vector3(Mathf.Lerp(180, 0f, (ctime - morning) / (dusk - morning)), 0, 0);
		sunLightObj.transform.localRotation = rot;

		//moon position
		moonLightObj.light.color = sunlight;
		// The moon is off between morning and dusk, at full strength before 0.2 and after 0.85,
		// and fades in the two gaps.
		if (ctime > morning && ctime < dusk) {
			moonLightObj.light.intensity = 0;
		} else if (ctime < small || ctime > big) {
			moonLightObj.light.intensity = moonMaxIntensity;
		} else if (ctime > small && ctime < morning) {
			moonLightObj.light.intensity = Mathf.Lerp(moonMaxIntensity, 0, (ctime - small) / (morning - small));
		} else if (ctime > dusk) {
			moonLightObj.light.intensity = Mathf.Lerp(0f, moonMaxIntensity, (ctime - dusk) / (big - dusk));
		}

		// Exactly one of the sun and moon spheres is visible, swapped at the morning and dusk
		// thresholds.
		if (ctime > morning && ctime < dusk) {
			sunSphereParent.SetActive(true);
			moonSphereParent.SetActive(false);
			rot = sunSphereParent.transform.rotation;
			var euler = rot.eulerAngles;
			euler.z = Mathf.Lerp(60, -40, (ctime - morning) / (dusk - morning));
			rot.eulerAngles = euler;
			sunSphereParent.transform.rotation = rot;
		}
		else {
			sunSphereParent.SetActive(false);
			moonSphereParent.SetActive(true);
			rot = moonSphereParent.transform.rotation;
			var euler = rot.eulerAngles;
			if (ctime > dusk) {
				euler.z = Mathf.Lerp(60, 10, (ctime - dusk)/(1 - dusk));
			} else {
				// Before morning the moon sphere turns from 10° at midnight to -40° at 0.33.
				euler.z = Mathf.Lerp(10, -40, (ctime)/(morning));
			}
			rot.eulerAngles = euler;
			moonSphereParent.transform.rotation = rot;
		}

		rot = Quaternion.identity;
		// Between dusk and 0.85 the factor is negative and clamps to 0, so the moonlight stays at
		// 180°; for example 0.925 gives 0.5 and 135°.
		if (ctime >= dusk) {
			rot.eulerAngles = new Vector3(Mathf.Lerp(180, 90f, (ctime - big) / (1 - big)), 0, 0);
		}
		else {
			// ctime / 0.2 clamps at 1, so from 0.2 until dusk the moonlight points at 0°.
			rot.eulerAngles = new Vector3(Mathf.Lerp(90, 0f, ctime / small), 0, 0);
		}
		moonLightObj.transform.rotation = rot;
	}

	private IEnumerator deactAgain() {
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		allparent.SetActive(false);
		cam.enabled = false;
	}

	private void OnGUI() {
	}

	private IEnumerator GenerateTextures() {
		float p = 0;
		int i = 0;
		var w = 2048;
		var h = 2048;
		var cols = w / 256;
		float cnt = (w / 256) * (h/64);
		float delta = 1f / cnt;
		var t = new Texture2D(w, h);
		while (p < 1) {
			setDayTime(p, false);
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			RenderTexture.active = cam.targetTexture;
			t.ReadPixels(new Rect(0, 0, 256, 64), (i % cols) * 256, (i / cols) * 64);
			p += delta;
			i++;
		}
		var pnt = t.EncodeToPNG();
		File.WriteAllBytes("D:\\temp\\timestuff_" + w + "_" + h + ".png", pnt);
	}

	/// <summary>
	/// lastRender keeps the real time of the latest update.
	/// </summary>
	public static void setDayTime(float newctime, bool dofast=false) {
		if (mInst!=null && mInst.gameObject.activeSelf) {
			mInst.ctime = newctime;
			mInst.lastRender = Time.realtimeSinceStartup;
			mInst.updatePosition();
		}
	}
}
