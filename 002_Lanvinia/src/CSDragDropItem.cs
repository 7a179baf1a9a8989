/*
 * A drag-and-drop item for mouse input. The first drag moves the item under the drag root and each
 * later drag moves it by the pointer delta. Releasing the press after a drag calls Drop.
 */
using UnityEngine;

[AddComponentMenu("NGUI/CS/DragnDrop Item")]
public class CSDragDropItem: MyDragDropItem {
	
	protected override void OnDrag (Vector2 delta)
	{
		if (UICamera.currentTouchID == -1){
			if(!mIsDragging)
			{
				mIsDragging=true;
				// The old parent is stored in mParent so that the drop can use it.
				mParent=mTrans.parent;
				mTrans.parent=DragDropRoot.root;
				Vector3 pos= mTrans.localPosition;
				pos.z=-0.1f;
				mTrans.localPosition = pos;
				// Notifies all children of the item that it now has a new parent.
				mTrans.BroadcastMessage("CheckParent", SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				mTrans.localPosition += (Vector3)delta;
			}
		}
	}
	protected override void OnPress(bool isPressed)
	{
		bool bOld=mIsDragging;
		mIsDragging=false;
		Collider c = this.collider;
		// The collider is off while the item is held and is turned back on when the press is
		// released.
		if (c != null) c.enabled = !isPressed;
		if (!isPressed)
		{
			if(bOld)
				Drop ();
		}
	}
	
}
