// Stand-in for NGUI 2.x widgets and panels (UIWidget, UILabel, UISprite, UIFilledSprite, UITexture, UIFont, UIPanel): they hold their values and draw nothing.
using System.Text.RegularExpressions;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	public float alpha { get { return color.a; } set { Color c = color; c.a = value; color = c; } }
	public Transform cachedTransform { get { return transform; } }
	public virtual Vector2 relativeSize { get { return Vector2.one; } }
	UIPanel panel;

	public virtual void MakePixelPerfect()
	{
		Vector3 p = cachedTransform.localPosition;
		cachedTransform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), p.z);
	}

	public void CreatePanel()
	{
		if (panel != null) return;
		panel = NGUITools.FindInParents<UIPanel>(gameObject);
		if (panel != null) return;
		Transform root = cachedTransform;
		while (root.parent != null) root = root.parent;
		panel = root.gameObject.AddComponent<UIPanel>();
	}
}

public class UIFont : MonoBehaviour { }

public class UILabel : UIWidget
{
	const float CharWidth = 0.5f;
	[SerializeField] string mText = "";
	public UIFont font;
	public int lineWidth;
	public string text { get { return mText; } set { mText = value ?? ""; } }

	// Size in font-size units: the widest wrapped line (each character half a unit wide) by the line count.
	public override Vector2 relativeSize
	{
		get
		{
			float scale = cachedTransform.localScale.x;
			int perLine = lineWidth > 0 && scale > 0f ? Mathf.Max(1, (int)(lineWidth / scale / CharWidth)) : int.MaxValue;
			int lines = 0, widest = 0;
			foreach (string para in Regex.Replace(mText, @"\[[0-9a-fA-F]{6}\]|\[-\]", "").Split('\n'))
			{
				int len = 0;
				lines++;
				foreach (string word in para.Split(' '))
				{
					if (len > 0 && len + 1 + word.Length > perLine) { widest = Mathf.Max(widest, len); lines++; len = word.Length; }
					else len += (len > 0 ? 1 : 0) + word.Length;
				}
				widest = Mathf.Max(widest, len);
			}
			return new Vector2(widest * CharWidth, lines);
		}
	}
}

public class UISprite : UIWidget
{
	public string spriteName;
}

public class UIFilledSprite : UISprite
{
	[SerializeField] float mFill = 1f;
	public float fillAmount { get { return mFill; } set { mFill = Mathf.Clamp01(value); } }
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
	public Rect uvRect = new Rect(0f, 0f, 1f, 1f);

	public override void MakePixelPerfect()
	{
		if (mainTexture != null)
			cachedTransform.localScale = new Vector3(mainTexture.width * uvRect.width, mainTexture.height * uvRect.height, 1f);
		base.MakePixelPerfect();
	}
}

public class UIPanel : MonoBehaviour
{
	public float alpha = 1f;
	// Clipping area: centre x, y and size z, w; a zero size means no clipping.
	public Vector4 clipRange;
	public Transform cachedTransform { get { return transform; } }

	// Nothing is drawn, so there are no draw calls to rebuild.
	public void Refresh() { }

	public void ConstrainTargetToBounds(Transform target, bool immediate)
	{
		if (clipRange.z <= 0f || clipRange.w <= 0f) return;
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(cachedTransform, target);
		Vector2 min = new Vector2(clipRange.x - clipRange.z * 0.5f, clipRange.y - clipRange.w * 0.5f);
		Vector2 max = new Vector2(clipRange.x + clipRange.z * 0.5f, clipRange.y + clipRange.w * 0.5f);
		Vector3 off = new Vector3(Shift(b.min.x, b.max.x, min.x, max.x, false), Shift(b.min.y, b.max.y, min.y, max.y, true), 0f);
		target.localPosition += off;
	}

	// Offset that brings [lo,hi] inside [min,max]; a larger span is aligned to the top (high) or left side.
	static float Shift(float lo, float hi, float min, float max, bool high)
	{
		if (hi - lo > max - min) return high ? max - hi : min - lo;
		if (lo < min) return min - lo;
		if (hi > max) return max - hi;
		return 0f;
	}
}
