/*
 * Places four cover objects at the corners of the minimap photo's custom bounds, each turned a
 * further 90 degrees about y, scaled from the bounds' extents, and lifted above the bounds.
 */
using UnityEngine;

public class MinimapFoWCover : MonoBehaviour {
	
	public KGFMapSystem map;
	public GameObject fowcover1;
	public GameObject fowcover2;
	public GameObject fowcover3;
	public GameObject fowcover4;
	/// <summary>
	/// Set in Awake; the static updateCover uses it, so an instance must have awoken first.
	/// </summary>
	private static MinimapFoWCover i;
	
	void Awake () {
		i = this;
		fowcover1.transform.localRotation = Quaternion.identity;
		fowcover2.transform.localRotation = Quaternion.Euler(0,90.0f,0);
		fowcover3.transform.localRotation = Quaternion.Euler(0,180.0f,0);
		fowcover4.transform.localRotation = Quaternion.Euler(0,270.0f,0);
	}
	
	private void updateCoverNS() {
		Bounds polyBox = map.itsDataModuleMinimap.itsPhoto.itsCustomBounds;
		Vector3 minPos = new Vector3(polyBox.min.x, 0.0f, polyBox.min.z);
		Vector3 maxPos = new Vector3(polyBox.max.x, 0.0f, polyBox.max.z);
		// Corners run max, (max x, min z), min, (min x, max z), matching rotations 0, 90, 180 and
		// 270.
		fowcover1.transform.localPosition = maxPos;
		fowcover2.transform.localPosition = new Vector3(maxPos.x,0.0f,minPos.z);
		fowcover3.transform.localPosition = minPos;
		fowcover4.transform.localPosition = new Vector3(minPos.x,0.0f,maxPos.z);
		
		// Extents of 50 on x give a scale of 20 for covers 1 and 3; z extents set covers 2 and 4.
		float s_2size = polyBox.extents.x/2.5f;
		float n_w_size = polyBox.extents.z/2.5f;
		fowcover1.transform.localScale = Vector3.one*s_2size;
		fowcover2.transform.localScale = Vector3.one*n_w_size;
		fowcover3.transform.localScale = Vector3.one*s_2size;
		fowcover4.transform.localScale = Vector3.one*n_w_size;
		
		// Sits 1.5 units above the top of the bounds.
		transform.localPosition = new Vector3(0,polyBox.center.y + polyBox.extents.y + 1.5f,0);
	}

	public static void updateCover() {
		i.updateCoverNS();
	}

}
