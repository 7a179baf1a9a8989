/*
 * Tints the first Light found on this object or its children.
 */
using UnityEngine;
using PRIVIVAN.Model;

public class PathMarkerColor : MonoBehaviour {

	public PathMarkerColor() {}
	
	public void SetColor(Color c) {
		Light l = GetComponentInChildren<Light>();
		l.color = c;
	}
}
