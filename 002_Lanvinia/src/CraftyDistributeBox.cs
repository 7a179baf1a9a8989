using UnityEngine;

/// <summary>
/// Dialog that splits points between two values with a slider. ShowDistribute hands out amount
/// new points (val go to the second value, the rest to the first); ShowMove moves up to max points
/// from the first value to the second (val below 0 moves the other way), neither below zero.
/// </summary>
public class CraftyDistributeBox : WindowControl {
	public class Info {
		public string lockey;
		public int value;

		public Info(string lockey, int value) {
			this.lockey = lockey;
			this.value = value;
		}
	}

	public delegate void Callback(int val);

	public UILabel message;
	public UILabel lblFirst;
	public UILabel lblSecond;
	public CraftySlider slider;

	private static CraftyDistributeBox mInst;
	private Info first, second;
	private int amount;
	private Callback cb;

	void Start() {
		mInst = this;
		slider.OnValueChange = UpdateLabels;
		slider.OnSubmitCB = OnConfirm;
	}

	public static void ShowDistribute(string msg, Info first, Info second, int amount, Callback cb) {
		mInst.ShowBox(msg, first, second, amount, 0, amount, cb);
	}

	public static void ShowMove(string msg, Info first, Info second, int max, Callback cb) {
		mInst.ShowBox(msg, first, second, 0, -Mathf.Min(max, second.value), Mathf.Min(max, first.value), cb);
	}

	private void ShowBox(string msg, Info f, Info s, int amnt, int min, int max, Callback callback) {
		showWindow();
		message.text = msg;
		first = f;
		second = s;
		amount = amnt;
		slider.min = min;
		slider.max = max;
		slider.step = 1;
		slider.start = 0;
		slider.UpdateValues();
		UpdateLabels(0);
		cb = callback;
	}

	private void UpdateLabels(int val) {
		lblFirst.text = LanveLio.Loca(first.lockey) + ": " + (first.value + amount - val);
		lblSecond.text = LanveLio.Loca(second.lockey) + ": " + (second.value + val);
	}

	public void OnConfirm() {
		hideWindow();
		if (cb != null) cb(slider.val);
	}

	/// <summary>
	/// The caller waits for the choice, so the box only closes by confirming.
	/// </summary>
	public override void closeWindow() {
	}

	public override void HandleReturn() {
		OnConfirm();
	}
}
