// Stand-in for the KGF map system (KGFMapSystem minimap with fog of war, KGFMapIcon); it keeps the map state and draws nothing.
using System;
using UnityEngine;

public class KGFMapSystem : MonoBehaviour
{
	public class KGFDataFogOfWar
	{
		public int itsResolutionX = 10, itsResolutionY = 10;
		public float itsRevealDistance = 10f, itsRevealedFullDistance = 5f;
	}

	public class KGFDataPhoto
	{
		public float itsPixelPerMeter = 1f;
		public bool itsUseCustomBounds;
		public Bounds itsCustomBounds;
	}

	public class KGFDataMinimap
	{
		public KGFDataFogOfWar itsFogOfWar = new KGFDataFogOfWar();
		public KGFDataPhoto itsPhoto = new KGFDataPhoto();
	}

	// Settings objects are made per instance (a copy made by Instantiate gets its own).
	KGFDataMinimap minimap;
	public KGFDataMinimap itsDataModuleMinimap { get { return minimap ?? (minimap = new KGFDataMinimap()); } }
	public event EventHandler EventMouseMapIconLeft;
	Action<string> renderToolTip;
	bool fullscreen, minimapEnabled = true, modeStatic;
	float verticalMargin, horizontalMargin, minimapSize;
	GameObject target;
	Bounds scene;
	// Revealed share per fog cell, row by row over the scene's x/z extent: 0 hidden, 1 fully revealed.
	float[] fog;

	public void SetRenderToolTipMethod(Action<string> method) { renderToolTip = method; }
	public bool GetFullscreen() { return fullscreen; }
	public void SetFullscreen(bool on) { fullscreen = on; }
	public void SetMinimapEnabled(bool on) { minimapEnabled = on; }
	public bool GetModeStatic() { return modeStatic; }
	public void SetModeStatic(bool on) { modeStatic = on; }
	public void SetTarget(GameObject go) { target = go; }
	// The map is never dragged here, so there is no panning to stop.
	public void StopMapPanning() { }
	public void SetMinimapVerticalMargin(float v) { verticalMargin = v; }
	public void SetMinimapHorizontalMargin(float v) { horizontalMargin = v; }
	public void SetMinimapSize(float v) { minimapSize = v; }

	public void MeasureScene()
	{
		KGFDataPhoto photo = itsDataModuleMinimap.itsPhoto;
		// Without custom bounds the scene here is an empty box at the origin, unlike KGF, which
		// measures it from the level.
		scene = photo.itsUseCustomBounds ? photo.itsCustomBounds : new Bounds(Vector3.zero, Vector3.zero);
	}

	public void InitFogOfWar()
	{
		KGFDataFogOfWar f = itsDataModuleMinimap.itsFogOfWar;
		fog = new float[Math.Max(1, f.itsResolutionX) * Math.Max(1, f.itsResolutionY)];
	}

	public void RevealFogOfWar()
	{
		if (fog == null) InitFogOfWar();
		for (int i = 0; i < fog.Length; i++) fog[i] = 1f;
	}

	public void RevealFogOfWarAtPoint(Vector3 p)
	{
		if (fog == null) InitFogOfWar();
		KGFDataFogOfWar f = itsDataModuleMinimap.itsFogOfWar;
		int rx = Math.Max(1, f.itsResolutionX), ry = fog.Length / rx;
		for (int y = 0; y < ry; y++)
			for (int x = 0; x < rx; x++)
			{
				float cx = scene.min.x + (x + 0.5f) * scene.size.x / rx, cz = scene.min.z + (y + 0.5f) * scene.size.z / ry;
				float d = new Vector2(cx - p.x, cz - p.z).magnitude;
				float v = d <= f.itsRevealedFullDistance ? 1f : d >= f.itsRevealDistance ? 0f
					: 1f - (d - f.itsRevealedFullDistance) / (f.itsRevealDistance - f.itsRevealedFullDistance);
				fog[y * rx + x] = Mathf.Max(fog[y * rx + x], v);
			}
	}

	public string GetSaveString()
	{
		if (fog == null) return string.Empty;
		byte[] b = new byte[fog.Length];
		for (int i = 0; i < b.Length; i++) b[i] = (byte)Mathf.RoundToInt(fog[i] * 255f);
		return Convert.ToBase64String(b);
	}

	// Restores a saved fog state; one of another resolution is ignored.
	public void LoadFromString(string s)
	{
		if (fog == null) InitFogOfWar();
		if (string.IsNullOrEmpty(s)) return;
		byte[] b = Convert.FromBase64String(s);
		if (b.Length != fog.Length) return;
		for (int i = 0; i < b.Length; i++) fog[i] = b[i] / 255f;
	}

	void Update()
	{
		if (minimapEnabled && target != null && fog != null) RevealFogOfWarAtPoint(target.transform.position);
	}
}

public class KGFMapIcon : MonoBehaviour
{
	public class KGFDataMapIcon
	{
		public bool itsRotate = true;
		public bool itsVisible = true, itsShowArrow;
		public string itsCategory = "", itsToolTipText = "";
		public Color itsColor = Color.white;
	}

	KGFDataMapIcon data;
	public KGFDataMapIcon itsDataMapIcon { get { return data ?? (data = new KGFDataMapIcon()); } }

	public void SetVisibility(bool on) { itsDataMapIcon.itsVisible = on; }
	public void SetCategory(string category) { itsDataMapIcon.itsCategory = category; }
	public void SetToolTipText(string text) { itsDataMapIcon.itsToolTipText = text; }
	public void SetArrowUsage(bool on) { itsDataMapIcon.itsShowArrow = on; }
	public void SetColor(Color c) { itsDataMapIcon.itsColor = c; }
	public Color GetColor() { return itsDataMapIcon.itsColor; }
}
