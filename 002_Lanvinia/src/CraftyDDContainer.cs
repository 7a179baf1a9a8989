/*
 * Marks a slot with an equip type and tints it when the highlighted type matches. A mismatch never
 * untints a slot of type none; only UnhighlightContainer does that.
 */
using UnityEngine;

using PRIVIVAN.Model;

public class CraftyDDContainer : MonoBehaviour {
	
	public Item.EquipType type;
	public Vector2 itemOffset;
	protected UICraftyColorTint cct;
	void Awake() {
		cct = GetComponent<UICraftyColorTint>();
	}
	
	public void HighlightMatchingContainer(Item.EquipType tp) {
		if (cct != null) {
			if (type == tp)
				cct.doTint(true);
			else if (type != Item.EquipType.none && cct.isActive)
				cct.doTint(false);
		}
	}
	public void UnhighlightContainer() {
		if (cct != null && cct.isActive)
			cct.doTint(false);
	}
}
