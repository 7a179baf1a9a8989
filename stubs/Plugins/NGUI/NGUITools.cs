// Stand-in for NGUI 2.x helper classes NGUITools and NGUIMath.
using UnityEngine;

public static class NGUITools
{
	static float mVolume = 1f;
	static AudioSource mSource;
	public static float soundVolume { get { return mVolume; } set { mVolume = Mathf.Clamp01(value); } }

	public static void SetActive(GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	public static void SetActiveChildren(GameObject go, bool state)
	{
		foreach (Transform t in go.transform) t.gameObject.SetActive(state);
	}

	// A new empty object under parent, with a reset local transform and the parent's layer.
	public static GameObject AddChild(GameObject parent)
	{
		return Attach(parent, new GameObject());
	}

	// Instantiates prefab under parent with a reset local transform and the parent's layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		return Attach(parent, (GameObject)Object.Instantiate(prefab));
	}

	static GameObject Attach(GameObject parent, GameObject go)
	{
		if (parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	public static T AddWidget<T>(GameObject go) where T : UIWidget
	{
		return AddChild(go).AddComponent<T>();
	}

	// A box collider around the widgets of go, flat in z.
	public static BoxCollider AddWidgetCollider(GameObject go)
	{
		BoxCollider box = go.GetComponent<BoxCollider>();
		if (box == null) box = go.AddComponent<BoxCollider>();
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(go.transform);
		box.center = b.center;
		box.size = new Vector3(b.size.x, b.size.y, 0f);
		return box;
	}

	public static void PlaySound(AudioClip clip)
	{
		if (clip == null || mVolume <= 0.01f) return;
		if (mSource == null) mSource = new GameObject("NGUI Sound").AddComponent<AudioSource>();
		mSource.volume = mVolume;
		mSource.PlayOneShot(clip);
	}

	public static void MakePixelPerfect(Transform t)
	{
		UIWidget w = t.GetComponent<UIWidget>();
		if (w != null) w.MakePixelPerfect();
		foreach (Transform c in t) MakePixelPerfect(c);
	}

	// The camera of the UICamera on that layer, else the main camera.
	public static Camera FindCameraForLayer(int layer)
	{
		Camera c = UICamera.ForLayer(layer);
		return c != null ? c : Camera.main;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
		{
			T c = t.GetComponent<T>();
			if (c != null) return c;
		}
		return null;
	}
}

public static class NGUIMath
{
	public static Bounds CalculateRelativeWidgetBounds(Transform t)
	{
		return CalculateRelativeWidgetBounds(t, t);
	}

	// Bounds, in root's local space, of the widgets under child; each widget spans its relativeSize, scaled by its transform, around its position.
	internal static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child)
	{
		UIWidget[] widgets = child.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
		Matrix4x4 toLocal = root.worldToLocalMatrix;
		bool first = true;
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		foreach (UIWidget w in widgets)
		{
			Vector2 size = w.relativeSize;
			for (int i = 0; i < 4; i++)
			{
				Vector3 corner = new Vector3(((i & 1) == 0 ? -0.5f : 0.5f) * size.x, ((i & 2) == 0 ? -0.5f : 0.5f) * size.y, 0f);
				Vector3 p = toLocal.MultiplyPoint3x4(w.cachedTransform.TransformPoint(corner));
				if (first) { b = new Bounds(p, Vector3.zero); first = false; }
				else b.Encapsulate(p);
			}
		}
		return b;
	}
}
