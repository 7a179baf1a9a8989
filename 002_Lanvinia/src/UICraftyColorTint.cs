using UnityEngine;

/// <summary>
/// Highlights a widget by tinting it with color; doTint(false) gives it back its own color.
/// </summary>
public class UICraftyColorTint : MonoBehaviour {
	public UIWidget target;
	public Color color = Color.yellow;

	private Color mOriginal;

	public bool isActive { get; private set; }

	public bool tint {
		get { return isActive; }
		set { doTint(value); }
	}

	public void doTint(bool on) {
		if (target == null) target = GetComponentInChildren<UIWidget>();
		if (on == isActive || target == null) return;
		if (on) {
			mOriginal = target.color;
			target.color = color;
		} else target.color = mOriginal;
		isActive = on;
	}
}
