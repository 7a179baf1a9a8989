using UnityEngine;

/// <summary>
/// Draggable item like NGUI's DragDropItem: the first drag moves it under DragDropRoot, later drags
/// move it along; releasing after a drag drops it, which by default puts it back.
/// </summary>
public class MyDragDropItem : MonoBehaviour {
	protected Transform mTrans;
	protected Transform mParent;
	protected bool mIsDragging = false;

	void Awake() {
		mTrans = transform;
	}

	protected virtual void Drop() {
		mTrans.parent = mParent;
		mTrans.BroadcastMessage("CheckParent", SendMessageOptions.DontRequireReceiver);
	}

	protected virtual void OnDrag(Vector2 delta) {
		if (UICamera.currentTouchID > -2) {
			if (!mIsDragging) {
				mIsDragging = true;
				mParent = mTrans.parent;
				mTrans.parent = DragDropRoot.root;
				Vector3 pos = mTrans.localPosition;
				pos.z = 0f;
				mTrans.localPosition = pos;
				mTrans.BroadcastMessage("CheckParent", SendMessageOptions.DontRequireReceiver);
			} else mTrans.localPosition += (Vector3)delta;
		}
	}

	protected virtual void OnPress(bool isPressed) {
		bool wasDragging = mIsDragging;
		mIsDragging = false;
		Collider col = collider;
		if (col != null) col.enabled = !isPressed;
		if (!isPressed && wasDragging) Drop();
	}
}
