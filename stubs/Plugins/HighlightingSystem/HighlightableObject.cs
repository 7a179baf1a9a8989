// Stand-in for the Highlighting System's HighlightableObject (outline highlight of a renderer): keeps the highlight state and colour.
using UnityEngine;

public class HighlightableObject : MonoBehaviour
{
	public bool constantly;
	public Color constantColor = Color.yellow;

	public void ConstantOn(Color color) { constantColor = color; constantly = true; }
	public void ConstantOnImmediate(Color color) { ConstantOn(color); }
	public void ConstantOff() { constantly = false; }
	public void Off() { constantly = false; }
	// Materials are picked up again when drawn; nothing is drawn here.
	public void ReinitMaterials() { }
}
