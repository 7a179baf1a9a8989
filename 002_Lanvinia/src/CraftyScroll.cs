/*
 * Couples a UISlider with a draggable panel. Slider value v becomes vertical drag amount 1-v, so a
 * value of 1 shows the top. The mouse wheel and held arrow buttons change the slider value.
 * updateScrollContent turns the scroll colliders off when the panel needs no vertical movement.
 */
using UnityEngine;
using System.Collections;

public class CraftyScroll : MonoBehaviour {
    public CraftyDraggablePanel panel;
    private bool scrolling;
    private float scrollDelta;

    public UISlider slider;
    public float wheelFactor;
	void Start () {
	}
    public void OnSliderChange(float stepvalue) {
        panel.SetDragAmount(0f,1-stepvalue,false);
    }
    public void OnScroll(float delta) {
        if(!panel.shouldMoveVertically) return;
        slider.sliderValue+=delta*wheelFactor;
    }
    public void ScrollTo(float val) {
        slider.sliderValue = Mathf.Clamp01(val);
        OnSliderChange(slider.sliderValue);
    }
    /// <summary>
    /// Slider value 0 maps to drag amount 1, which is the bottom.
    /// </summary>
    public void ScrollToBottom() {
        ScrollTo(0f);
    }
	
    /// <summary>
    /// Repeats once per fixed step while an arrow button is held, and stops early once the slider
    /// reaches the end it is moving toward.
    /// </summary>
    IEnumerator doScroll() {
        while(scrolling) {
            if((slider.sliderValue == 1 && scrollDelta>0) ||
               (slider.sliderValue == 0 && scrollDelta<0))
                break;
            // Dividing by wheelFactor cancels the multiplication in OnScroll, so each step moves
            // the slider by exactly scrollDelta.
            OnScroll(scrollDelta/wheelFactor);
            yield return new WaitForFixedUpdate();
        }
    }
    public void scrollBtDown(GameObject sender) {
        if(!panel.shouldMoveVertically) return;
        // A button whose name contains "down" moves the slider by -0.01 per step; any other button
        // moves it by +0.01.
        scrollDelta = (sender.name.ToLower().Contains("down") ? -0.01f : 0.01f);
        
        scrolling = true;
        StartCoroutine(doScroll());
    }
    public void scrollBtUp(GameObject sender) {
        scrolling = false;
    }

    public void updateScrollContent() {
        panel.UpdateScrollbars(true);

        Debug.Log("Updating Scrollsize of "+panel.panel.name+": "+panel.bounds+" compared to "+panel.panel.clipRange);
        // Disables this object's collider and both slider colliders when the content fits, so they
        // ignore input.
        collider.enabled = panel.shouldMoveVertically;
        slider.collider.enabled = panel.shouldMoveVertically;
        slider.thumb.collider.enabled = panel.shouldMoveVertically;
    }
}
