using UnityEngine;
using PRIVIVAN.Model;

/// <summary>
/// Item icon of the inventory and the container window. While dragged it lights up the matching
/// containers under ddReceiverparent; a drop on a container asks the character screen what to do
/// (move there, go back, vanish, or wait for a question). A click shows the item's info.
/// </summary>
public class CraftyDDItem : MyDragDropItem {
	public Item itm;
	public ItemSet.ItemEntry ie;
	public CharacterScreen cs;
	public GameObject ddReceiverparent;
	public Transform ddRoot;
	public UILabel lblCount;
	public UITexture texImage;
	public float BaseZ = -3f;

	public void updateItem() {
		texImage.mainTexture = itm.image;
		lblCount.text = itm.count.ToString();
		NGUITools.SetActive(lblCount.gameObject, itm.isStackable);
	}

	/// <summary>
	/// Puts the icon into container p at the container's item offset.
	/// </summary>
	public void switchParent(Transform p) {
		mParent = p;
		transform.parent = p;
		CraftyDDContainer c = p.GetComponent<CraftyDDContainer>();
		Vector2 off = (c != null) ? c.itemOffset : Vector2.zero;
		transform.localPosition = new Vector3(off.x, off.y, BaseZ);
		transform.BroadcastMessage("CheckParent", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Back into the container it came from.
	/// </summary>
	public void moveItem() {
		switchParent(mParent != null ? mParent : transform.parent);
	}

	public void autoequipItem() {
		CraftyDDContainer target = cs.findAutoequipContainer(itm, string.Empty);
		if (target == null) return;
		mParent = transform.parent;
		place(cs.UpdateItemPosition(mParent.GetComponent<CraftyDDContainer>(), target, this), target);
	}

	private void place(CharacterScreen.UpdateItemReturn res, CraftyDDContainer target) {
		if (res == CharacterScreen.UpdateItemReturn.movenormal) switchParent(target.transform);
		else if (res == CharacterScreen.UpdateItemReturn.moveback) moveItem();
		else if (res == CharacterScreen.UpdateItemReturn.delete) Destroy(gameObject);
	}

	protected override void OnDrag(Vector2 delta) {
		if (UICamera.currentTouchID <= -2) return;
		if (!mIsDragging) {
			mIsDragging = true;
			mParent = mTrans.parent;
			mTrans.parent = (ddRoot != null) ? ddRoot : DragDropRoot.root;
			Vector3 pos = mTrans.localPosition;
			pos.z = BaseZ;
			mTrans.localPosition = pos;
			mTrans.BroadcastMessage("CheckParent", SendMessageOptions.DontRequireReceiver);
			if (ddReceiverparent != null)
				ddReceiverparent.BroadcastMessage("HighlightMatchingContainer", itm.slot, SendMessageOptions.DontRequireReceiver);
		} else mTrans.localPosition += (Vector3)delta * UIRoot.GetPixelSizeAdjustment(gameObject);
	}

	protected override void Drop() {
		if (ddReceiverparent != null)
			ddReceiverparent.BroadcastMessage("UnhighlightContainer", SendMessageOptions.DontRequireReceiver);
		Collider col = UICamera.lastHit.collider;
		CraftyDDContainer newcont = (col != null) ? col.GetComponent<CraftyDDContainer>() : null;
		CraftyDDContainer oldcont = mParent.GetComponent<CraftyDDContainer>();
		if (newcont == null || oldcont == null) moveItem();
		else place(cs.UpdateItemPosition(oldcont, newcont, this), newcont);
	}

	protected virtual void OnClick() {
		ItemInfo.Show(this);
	}
}
