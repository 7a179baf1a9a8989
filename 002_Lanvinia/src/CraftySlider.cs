/*
 * Maps an integer range [min,max] onto a 0..1 UISlider, with an optional text field showing the
 * same number. Typing, the up and down buttons with held repeats, and dragging all set
 * slider.sliderValue. They then notify OnValueChange and rewrite the input label. ignoreNextUpdate
 * suppresses the change event that a programmatic update triggers. After changing min, max, step
 * or start, call UpdateValues so the slider and the label pick up the new values.
 */
using UnityEngine;

public class CraftySlider : IgnoreTimeScale {
    public UIInput input;
    public int min;
    public int max = 100;
    public int step = 1;
    public int start = 0;
    public float downButtonTick = 0.1f;
    public float downButtonDelay = 0.3f;

    protected int sliderToInput(float val) {
        // Rounds the interpolated value with Unity's rounding, e.g. min 0, max 25, value 0.5 gives
        // 12.5, which rounds to 12.
        return Mathf.RoundToInt(Mathf.Lerp(min,max,val));
    }
    protected float inputToSlider(int val) {
        // Equal bounds would divide by zero, so that case skips the division.
        if(min!=max) {
            val = Mathf.Clamp(val,min,max);
            // Clamps, then normalizes, e.g. min 0, max 25, value 12 gives 0.48.
            return (val-min*1f)/(max-min*1f);
        }
        return min;
    }

    protected UISlider slider;
    private bool ignoreNextUpdate = false;
    public delegate void OnSubmitDelegate();
    public OnSubmitDelegate OnSubmitCB;
    public delegate void OnValueChangeDelegate(int newvalue);
    public OnValueChangeDelegate OnValueChange;
    public int val {
        get {
            return sliderToInput(slider.sliderValue);
        }
        // Setting the value goes through start and a full UpdateValues.
        set {
            start = value;
            UpdateValues();
        }
    }

	/// <summary>
	/// Routes the input's select events to this object so OnSelect applies the typed text when the
	/// field loses focus.
	/// </summary>
	void Awake () {
        if(input!=null) {
            CraftyForwardEvents cfe = input.GetComponent<CraftyForwardEvents>();
            if(cfe==null) 
                cfe = input.gameObject.AddComponent<CraftyForwardEvents>();
            cfe.target = gameObject;
            cfe.onInputChanged = false;
            cfe.onSelect = true;
        }
        UpdateValues();
	}
    public void UpdateValues() {
        slider = GetComponent<UISlider>();
        try {
            if(input!=null) {
                // Rejects a typed character when the text plus that character does not parse as an
                // integer, e.g. "12" plus "a", or a lone "-".
                input.validator = (string currentText,char nextChar) => {
                    try {
                        System.Convert.ToInt32(currentText+nextChar);
                    } catch(System.Exception) {
                        return (char)0;
                    }
                    return nextChar;
                };
            }
        } catch(System.Exception) {
        }
        // One slider position per step, e.g. min 0, max 25, step 5 gives 6 positions.
        slider.numberOfSteps = ((max-min)/step)+1;
        slider.sliderValue = inputToSlider(start);
        try {
            if(input!=null) {
                input.label.text = sliderToInput(slider.sliderValue).ToString();
            }
        } catch(System.Exception) {
        }
    }

    public void OnButtonPress(GameObject sender) {
        // Only a sender named "ButtonDown" decrements; any other sender increments.
        buttonDown = sender.name=="ButtonDown" ? -1 : 1;

        // A button press moves by step, as do held repeats in FixedUpdate.
        slider.sliderValue = inputToSlider(sliderToInput(slider.sliderValue)+buttonDown*step);
        // The first held repeat waits downButtonDelay; later repeats use downButtonTick.
        nextDown = downButtonDelay;
    }
    public void OnButtonRelease(GameObject sender) {
        buttonDown = 0;
    }
    public void OnSubmit(string inputstr) {
        OnInputChange(inputstr.Trim());
        if(OnSubmitCB!=null) {
            OnSubmitCB();
        }
    }
    public void OnSelect(bool sel) {
        if(!sel) {
            OnInputChange(input.text.Trim());
        }
    }
    public void OnInputChanged(UIInput sender) {
        // Skips one change event that followed a programmatic change.
        if(ignoreNextUpdate) {
            ignoreNextUpdate = false;
            return;
        }
        OnInputChange(sender.text);
    }
    private void OnInputChange(string newtext) {
        int newval;
        if(int.TryParse(newtext,out newval)) {
            // Marks the assignment so the slider's own change callback does not notify a second
            // time.
            ignoreNextUpdate = true;
            slider.sliderValue = inputToSlider(newval);
            ignoreNextUpdate = false;
            doNotify();
            input.label.text = sliderToInput(slider.sliderValue).ToString();
        }
    }
    
    protected int buttonDown = 0;
    protected float nextDown = 0.0f;
	void FixedUpdate () {
        // Uses real time from IgnoreTimeScale, so held buttons still repeat when the time scale is
        // 0.
        base.UpdateRealTimeDelta();
        if(buttonDown!=0) {
            nextDown -= realTimeDelta;
            if(nextDown<=0) {
                slider.sliderValue = inputToSlider(sliderToInput(slider.sliderValue)+buttonDown*step);
                doNotify();
                nextDown = downButtonTick;
            }
        }
	}

    public void OnSliderChange(float newval) {
        if(ignoreNextUpdate) {
            ignoreNextUpdate = false;
            return;
        }
        
        try {
            doNotify();
            input.label.text = sliderToInput(newval).ToString();
            // Round-trips the value through its integer and snaps a slider that sits between
            // integer positions onto the exact one.
            float check = inputToSlider(System.Convert.ToInt32(input.label.text));
            if(newval!=check) {
                slider.sliderValue = check;
            }
        } catch(System.Exception) {
        }
    }
    private void doNotify() {
        if(OnValueChange!=null) {
            OnValueChange(sliderToInput(slider.sliderValue));
        }
    }
}
