using UnityEngine;

/// <summary>
/// Settings of a location's map photo for the minimap: its resolution and the area it covers.
/// </summary>
public class MapPhotoData : MonoBehaviour {
	public float pixelsPerMeter = 1f;
	public Bounds customBounds;
}
