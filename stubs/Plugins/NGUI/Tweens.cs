// Stand-in for NGUI 2.x tweens (UITweener, TweenColor, TweenAlpha, TweenPosition, TweenRotation, TweenVolume, SpringPanel): Begin applies the end value at once; onFinished runs on the tween's next Update.
using UnityEngine;

public abstract class UITweener : IgnoreTimeScale
{
	public enum Method { Linear, EaseIn, EaseOut }
	public delegate void OnFinished(UITweener tween);
	public OnFinished onFinished;
	public Method method = Method.Linear;
	public float duration = 1f;
	bool pending;

	protected static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T t = go.GetComponent<T>();
		if (t == null) t = go.AddComponent<T>();
		t.duration = duration;
		t.method = Method.Linear;
		t.onFinished = null;
		t.pending = true;
		t.enabled = true;
		return t;
	}

	/// <summary>
	/// Fires on the first Update whatever the duration or method, which are stored but never read
	/// here; NGUI's UITweener instead runs for duration seconds.
	/// </summary>
	void Update()
	{
		if (!pending) return;
		pending = false;
		enabled = false;
		if (onFinished != null) onFinished(this);
	}
}

public class TweenColor : UITweener
{
	public Color to = Color.white;
	Material mMat;

	public Color color
	{
		get
		{
			UIWidget w = GetComponent<UIWidget>();
			if (w != null) return w.color;
			Light l = GetComponent<Light>();
			if (l != null) return l.color;
			return mMat != null ? mMat.color : Color.black;
		}
		set
		{
			UIWidget w = GetComponent<UIWidget>();
			Light l = GetComponent<Light>();
			if (w != null) w.color = value;
			else if (l != null) l.color = value;
			else if (mMat != null) mMat.color = value;
		}
	}

	// Takes up the renderer's current material, after it was swapped.
	public void updateMMat()
	{
		Renderer r = GetComponent<Renderer>();
		mMat = r != null ? r.material : null;
	}

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor t = Begin<TweenColor>(go, duration);
		t.updateMMat();
		t.to = color;
		t.color = color;
		return t;
	}
}

public class TweenAlpha : UITweener
{
	public float to = 1f;

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha t = Begin<TweenAlpha>(go, duration);
		t.to = alpha;
		UIWidget w = go.GetComponent<UIWidget>();
		UIPanel p = go.GetComponent<UIPanel>();
		if (w != null) w.alpha = alpha;
		if (p != null) p.alpha = alpha;
		return t;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 to;

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition t = Begin<TweenPosition>(go, duration);
		t.to = pos;
		go.transform.localPosition = pos;
		return t;
	}
}

public class TweenRotation : UITweener
{
	public Vector3 to;

	public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
	{
		TweenRotation t = Begin<TweenRotation>(go, duration);
		t.to = rot.eulerAngles;
		go.transform.localRotation = rot;
		return t;
	}
}

public class TweenVolume : UITweener
{
	public float to = 1f;

	public static TweenVolume Begin(GameObject go, float duration, float targetVolume)
	{
		TweenVolume t = Begin<TweenVolume>(go, duration);
		t.to = targetVolume;
		AudioSource a = go.GetComponent<AudioSource>();
		if (a != null) a.volume = targetVolume;
		return t;
	}
}

// Moves a clipped panel to a position, shifting its clip area the opposite way so the view scrolls.
public class SpringPanel : IgnoreTimeScale
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	/// <summary>
	/// Jumps at once and never reads strength, where NGUI's SpringPanel eases toward the target
	/// over several frames.
	/// </summary>
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		Vector3 delta = pos - go.transform.localPosition;
		go.transform.localPosition = pos;
		UIPanel p = go.GetComponent<UIPanel>();
		if (p != null)
		{
			Vector4 cr = p.clipRange;
			cr.x -= delta.x;
			cr.y -= delta.y;
			p.clipRange = cr;
		}
		return sp;
	}
}
