using UnityEngine;

/// <summary>
/// Image button like NGUI's UIImageButton: the target sprite shows the normal, hover, pressed or
/// disabled image. A toggle button flips isDown on click and keeps the pressed image while down.
/// SetIcon names the images after one icon: icon, icon_hover, icon_pressed, icon_disabled.
/// </summary>
public class UICraftyImageButton : MonoBehaviour {
	public UISprite target;
	public UILabel targetLabel;
	public string normalSprite;
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;
	public bool isToggle;

	private bool mEnabled = true;
	private bool mDown;
	private bool mHover;

	public string iconName { get; private set; }

	public bool isEnabled {
		get { return mEnabled; }
		set {
			mEnabled = value;
			if (collider != null) collider.enabled = value;
			UpdateImage();
		}
	}

	public bool isDown {
		get { return mDown; }
		set { mDown = value; UpdateImage(); }
	}

	public void SetIcon(string icon) {
		iconName = icon;
		normalSprite = icon;
		hoverSprite = icon + "_hover";
		pressedSprite = icon + "_pressed";
		disabledSprite = icon + "_disabled";
		UpdateImage();
	}

	void Awake() {
		if (target == null) target = GetComponentInChildren<UISprite>();
	}

	void OnEnable() {
		mHover = false;
		UpdateImage();
	}

	void UpdateImage() {
		SetSprite(!mEnabled ? disabledSprite : mDown ? pressedSprite : mHover ? hoverSprite : normalSprite);
	}

	void SetSprite(string sprite) {
		if (target != null && !string.IsNullOrEmpty(sprite)) target.spriteName = sprite;
	}

	void OnHover(bool isOver) {
		mHover = isOver;
		UpdateImage();
	}

	void OnPress(bool pressed) {
		if (mEnabled && pressed) SetSprite(pressedSprite);
		else UpdateImage();
	}

	void OnClick() {
		if (mEnabled && isToggle) isDown = !mDown;
	}
}
