/*
 * Resizes a window by dragging its edges. The drag delta, scaled by the UI pixel size adjustment,
 * is added to the background widget's scale: only the height for BottomBar, only the width for
 * RightSide, and both for any other handle. y is negated so dragging down grows the window, and
 * resizeCB may adjust the size first.
 */
using UnityEngine;

public class WindowResizeable : ForwardDragReceiver {
    public UIWidget background;

    public delegate Vector3 OnModifyResize(Vector3 wantsize);

    public OnModifyResize resizeCB;

	public override void OnDrag(Vector2 delta, ForwardDrag fwd) {
		Vector3 v = Vector3.zero;
		if(fwd.name == "BottomBar") {
			v.y = -delta.y;
		} else if(fwd.name == "RightSide") {
			v.x = delta.x;
		} else {
			v.x = delta.x;
			v.y = -delta.y;
		}
		Vector3 bsize = background.cachedTransform.localScale;
        bsize += v * UIRoot.GetPixelSizeAdjustment(gameObject);
        if (resizeCB!=null) {
            bsize = resizeCB(bsize);
        }
		background.cachedTransform.localScale = bsize;
	}

    public void ResizeWindow(Vector3 newsize){
        background.cachedTransform.localScale=newsize;
    }
}
