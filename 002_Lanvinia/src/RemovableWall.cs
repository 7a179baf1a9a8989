/*
 * A wall whose tiles are active unless the state is open. Opening fades each tile that has a mesh
 * renderer to alpha 0 using the transparent material, then hides every tile when the last tween
 * ends. Without that material, or without any renderer, the tiles disappear at once. Closing only
 * updates lockstate and the saved dds entry.
 */
using UnityEngine;
using PRIVIVAN.Model;


public class RemovableWall : Door {
	
	public GameObject[] wallTiles;
	public Material TransparentMaterial;
	
	// Use this for initialization
	void Start () {
		
	}
	
	public override void forceDoorState(LockableState which){
		if(which == LockableState.open) {
			ChangeWallObjects(false);
		} else {
			ChangeWallObjects(true);
		}
		lockstate = which;
	}
	
	private void ChangeWallObjects(bool active){
		foreach(var it in wallTiles) {
			it.SetActive(active);
		}
	}
	
	private void HideWallObjects(UITweener tween) {
		ChangeWallObjects(false);
	}
	
	public override void setDoorState(LockableState which, bool wasmagical = false){
		if (which == lockstate)
			return; // No change.
		if(which == LockableState.open) {
			if( TransparentMaterial != null) {
			TweenColor tween = null;
			foreach(var it in wallTiles) {
				MeshRenderer meshrend = it.GetComponent<MeshRenderer>(); // the parts should have the same transparent material for this to work.
				if(meshrend != null){
				meshrend.material = TransparentMaterial;
				Color newcol = meshrend.material.color;
				newcol.a = 0.0f;
				tween = TweenColor.Begin(it, 2f, newcol);
				}
			}
			// Only the last tile's tween gets the callback; every tween runs two seconds.
			if (tween != null)
				tween.onFinished = HideWallObjects;
			else
				ChangeWallObjects(false);
			} else {
				ChangeWallObjects(false);
			}
		}
		
		lockstate = which;

		// update dungeon data for save
		dds[internalname] = which;
	}
}
