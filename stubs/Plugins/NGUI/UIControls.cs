// Stand-in for NGUI 2.x controls and input plumbing (UICheckbox, UISlider, UIInput, buttons, UIGrid, UIAnchor, UIStretch, UIRoot, UICamera, UIForwardEvents, UIEventListener, DragDropRoot, IgnoreTimeScale).
using System.Collections.Generic;
using UnityEngine;

public class IgnoreTimeScale : MonoBehaviour
{
	float mLast = -1f, mDelta;
	public float realTimeDelta { get { return mDelta; } }

	protected float UpdateRealTimeDelta()
	{
		float now = Time.realtimeSinceStartup;
		mDelta = mLast < 0f ? 0f : Mathf.Max(0f, now - mLast);
		mLast = now;
		return mDelta;
	}
}

public class UICheckbox : MonoBehaviour
{
	/// <summary>
	/// A plain field here: setting it sends no OnActivate and changes no checkmark, unlike NGUI's
	/// UICheckbox.isChecked.
	/// </summary>
	public bool isChecked;
}

public class UISlider : IgnoreTimeScale
{
	public Transform foreground;
	public Transform thumb;
	public int numberOfSteps;
	// Receiver of functionName(float) when the value changes; none set means this object.
	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";
	[SerializeField] float mValue = 1f;

	public float sliderValue
	{
		get { return mValue; }
		// Foreground and thumb are never moved or scaled here, unlike NGUI's UISlider.
		set
		{
			float v = Mathf.Clamp01(value);
			if (numberOfSteps > 1) v = Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
			if (v == mValue) return;
			mValue = v;
			GameObject rcv = eventReceiver != null ? eventReceiver : gameObject;
			if (!string.IsNullOrEmpty(functionName)) rcv.SendMessage(functionName, v, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class UIInput : MonoBehaviour
{
	public delegate char Validator(string currentText, char nextChar);
	internal static UIInput selection;
	public UILabel label;
	public Validator validator;
	[SerializeField] string mText = "";

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; if (label != null) label.text = mText; }
	}

	// Selecting sends OnSelect(true) here and OnSelect(false) to the input that had the focus.
	public bool selected
	{
		get { return selection == this; }
		set
		{
			if (value == selected) return;
			UIInput old = selection;
			selection = value ? this : null;
			if (old != null) old.gameObject.SendMessage("OnSelect", false, SendMessageOptions.DontRequireReceiver);
			if (value) gameObject.SendMessage("OnSelect", true, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class UIButton : MonoBehaviour
{
	/// <summary>
	/// Only stored: no hover or press colour is tweened on it, unlike NGUI's UIButton.
	/// </summary>
	public GameObject tweenTarget;
}

public class UIImageButton : MonoBehaviour { }

public class UIToggleButton : MonoBehaviour
{
	public bool buttonenabled = true;
	public bool down;

	public void setDown(bool state) { down = state; }

	void OnClick() { if (buttonenabled) setDown(!down); }
}

public class UIGrid : MonoBehaviour
{
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;

	// Lays the children out row by row, maxPerLine to a row (0: one row).
	public void Reposition()
	{
		int x = 0, y = 0;
		foreach (Transform t in transform)
		{
			if (hideInactive && !t.gameObject.activeSelf) continue;
			t.localPosition = new Vector3(cellWidth * x, -cellHeight * y, t.localPosition.z);
			if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
		}
	}
}

/// <summary>
/// Never moves the object, unlike NGUI's UIAnchor, which keeps it at the chosen screen side.
/// </summary>
public class UIAnchor : MonoBehaviour
{
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }
	public Side side = Side.Center;
	public Vector2 absoluteOffset = Vector2.zero;
}

public class UIStretch : MonoBehaviour
{
	public Vector2 initialSize = Vector2.one;
}

public class UIRoot : MonoBehaviour
{
	public enum Scaling { PixelPerfect, FixedSize }
	public static List<UIRoot> list = new List<UIRoot>();
	public Scaling scalingStyle = Scaling.PixelPerfect;
	public int manualHeight = 720;

	void Awake() { list.Add(this); }
	void OnDestroy() { list.Remove(this); }

	// UI units per screen pixel under the root above go.
	public static float GetPixelSizeAdjustment(GameObject go)
	{
		UIRoot root = NGUITools.FindInParents<UIRoot>(go);
		if (root == null || root.scalingStyle != Scaling.FixedSize) return 1f;
		return (float)root.manualHeight / Mathf.Max(2, Screen.height);
	}

	public static void Broadcast(string funcName, object param)
	{
		foreach (UIRoot r in list.ToArray())
			if (r != null) r.BroadcastMessage(funcName, param, SendMessageOptions.DontRequireReceiver);
	}
}

/// <summary>
/// Sends no input events and casts no rays, unlike NGUI's UICamera; its statics change only when
/// other code sets them.
/// </summary>
public class UICamera : MonoBehaviour
{
	static readonly List<UICamera> list = new List<UICamera>();
	// -1 is the left mouse button, the touch that the scripts treat as a click.
	public static int currentTouchID = -1;
	public static GameObject fallThrough;
	public static Camera currentCamera;
	public static RaycastHit lastHit;
	public float tooltipDelay = 1f;

	public static bool inputHasFocus { get { return UIInput.selection != null; } }
	public static Camera mainCamera { get { return list.Count > 0 ? list[0].GetComponent<Camera>() : null; } }

	internal static Camera ForLayer(int layer)
	{
		foreach (UICamera c in list)
			if (c.gameObject.layer == layer) return c.GetComponent<Camera>();
		return null;
	}

	void Awake() { list.Add(this); }
	void OnDestroy() { list.Remove(this); }
}

public class UIForwardEvents : MonoBehaviour
{
	public class Container
	{
		public GameObject sender;
		public bool bvalue;
		public Container(GameObject sender, bool bvalue) { this.sender = sender; this.bvalue = bvalue; }
	}

	public GameObject target;
	public bool onPress;
	public bool onSelect;

	/// <summary>
	/// Sends a Container where NGUI's UIForwardEvents sends the bool alone.
	/// </summary>
	void OnPress(bool isPressed)
	{
		if (onPress && target != null) target.SendMessage("OnPress", new Container(gameObject, isPressed), SendMessageOptions.DontRequireReceiver);
	}

	void OnSelect(bool selected)
	{
		if (onSelect && target != null) target.SendMessage("OnSelect", selected, SendMessageOptions.DontRequireReceiver);
	}
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public VoidDelegate onClick;

	void OnClick() { if (onClick != null) onClick(gameObject); }

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener l = go.GetComponent<UIEventListener>();
		return l != null ? l : go.AddComponent<UIEventListener>();
	}
}

public class DragDropRoot : MonoBehaviour
{
	public static Transform root;

	void Awake() { root = transform; }
	void OnDestroy() { if (root == transform) root = null; }
}
