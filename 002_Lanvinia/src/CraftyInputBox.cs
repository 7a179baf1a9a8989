/*
 * Runs a numeric input dialog through one shared instance, which Start registers as mInst, so the
 * static Show overloads work only after Start has run. Each Show call fills the slider's range,
 * step and start value, then stores the caller's callback. Confirm, the return key and a submit
 * from the slider all end in OnConfirm. Cancel and closing the window end in OnCancel. Both hide
 * the window and pass a success flag and the slider's current value to the stored callback.
 */
using UnityEngine;

public class CraftyInputBox : WindowControl {
    protected static CraftyInputBox mInst;

    public delegate void Callback(bool success,int val);
    private Callback cb;

    public CraftySlider slider;
    public UILabel message;

    void Start() {
        mInst = this;
        slider.OnSubmitCB = OnConfirm;
    }
    public string Loca(string input,params object[] list) {
        return LanveLio.Loca(input, list);
    }
    public static void Show(string msg,int max,Callback _cb) {
        // Defaults to step 5 and a start in the middle by integer division, e.g. max 25 gives
        // start 12.
        mInst.ShowInput(msg, 0, max, 5, max / 2, _cb);
    }
    public static void Show(string msg,int max,int start,Callback _cb) {
        mInst.ShowInput(msg, 0, max, 5, start, _cb);
    }
    public static void Show(string msg, int min, int max, int step, Callback _cb) {
        // Start is 0 here, and the slider clamps that into [min,max], so a min above 0 starts at
        // min.
        mInst.ShowInput(msg,min,max,step,0,_cb);
    }
    public static void Show(string msg,int min,int max,int step,int start,Callback _cb) {
        mInst.ShowInput(msg, min, max, step, start, _cb);
    }
    public override void showWindow() {
        base.showWindow();
    }
    public void ShowInput(string msg, int min, int max, int step, int start, Callback _cb) {
        showWindow();
        message.text = Loca(msg);
        slider.min = min;
        slider.max = max;
        slider.step = step;
        slider.start = start;
        // UpdateValues must run after all four fields are set, since it recomputes the step count
        // and the slider position from them.
        slider.UpdateValues();
        // Each Show replaces the callback, so only the latest caller is notified.
        cb = _cb;
    }
    public void OnConfirm() {
        hideWindow();
        if (cb != null) {
            cb(true, slider.val);
        }
    }
    public void OnCancel() {
        hideWindow();
        if(cb!=null) {
            cb(false, slider.val);
        }
    }
    public override void closeWindow() {
        OnCancel();
    }
    public override void HandleReturn() {
        OnConfirm();
    }
}
