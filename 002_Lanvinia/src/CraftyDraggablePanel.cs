using UnityEngine;

/// <summary>
/// Scrolled content of a clipped panel, like NGUI's UIDraggablePanel: the content is moved by a
/// drag amount (0..1 each way) and the panel's clip range follows, so the content seems to scroll.
/// The scroll bar lives in CraftyScroll.
/// </summary>
[RequireComponent(typeof(UIPanel))]
public class CraftyDraggablePanel : MonoBehaviour {
	public Vector2 relativePositionOnReset = Vector2.zero;

	private Transform mTrans;
	private UIPanel mPanel;
	private Bounds mBounds;
	private bool mCalculatedBounds;

	public UIPanel panel {
		get {
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	/// <summary>
	/// Bounds of the content in the panel's space, calculated once until UpdateScrollbars(true).
	/// </summary>
	public Bounds bounds {
		get {
			if (!mCalculatedBounds) {
				mCalculatedBounds = true;
				mBounds = NGUIMath.CalculateRelativeWidgetBounds(transform);
			}
			return mBounds;
		}
	}

	public bool shouldMoveVertically {
		get { return bounds.size.y > panel.clipRange.w; }
	}

	public void UpdateScrollbars(bool recalculateBounds) {
		if (recalculateBounds) mCalculatedBounds = false;
	}

	/// <summary>
	/// x 0 shows the left edge of the content, 1 the right; y 0 the top, 1 the bottom.
	/// </summary>
	public void SetDragAmount(float x, float y, bool updateScrollbars) {
		if (mTrans == null) mTrans = transform;
		Bounds b = bounds;
		if (b.min.x == b.max.x || b.min.y == b.max.y) return;
		Vector4 cr = panel.clipRange;
		float hx = cr.z * 0.5f;
		float hy = cr.w * 0.5f;
		float ox = Mathf.Lerp(b.min.x + hx, b.max.x - hx, x);
		float oy = Mathf.Lerp(b.max.y - hy, b.min.y + hy, y);
		Vector3 pos = mTrans.localPosition;
		pos.x += cr.x - ox;
		pos.y += cr.y - oy;
		mTrans.localPosition = pos;
		cr.x = ox;
		cr.y = oy;
		panel.clipRange = cr;
		if (updateScrollbars) UpdateScrollbars(false);
	}

	public void ResetPosition() {
		mCalculatedBounds = false;
		SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y, false);
	}
}
