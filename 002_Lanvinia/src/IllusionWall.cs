/*
 * A wall hiding a passage: its tiles are inactive when the state is open and active otherwise.
 * Opening during play counts a secret-door stat, turns on the effect object and fades each tile to
 * alpha 0 over two seconds with the transparent materials. When the last started NGUI tween
 * finishes, every tile is deactivated. The new state is saved in dds under internalname.
 */
using UnityEngine;
using PRIVIVAN.Model;

public class IllusionWall : Door {
	
	public GameObject[] wallTiles;
	public GameObject effect;
	public Material TransparentMaterial;
	public Material TransparentMaterial2;
	
	// Use this for initialization
	void Start () {
		effect.SetActive(false);
	}
	
	public override void forceDoorState(LockableState which){
		if(which == LockableState.open) {
			foreach(var it in wallTiles) {
				it.SetActive(false);
			}
		} else {
			foreach(var it in wallTiles) {
				it.SetActive(true);
			}
		}
		lockstate = which;
	}
	public override void setDoorState(LockableState which, bool wasmagical = false){
		if (which == lockstate)
			return; // No change.
		if(which == LockableState.open) {
			MCP.mInst.StatsController.IncrementStatInt("STAT_SECRETDOOR",1,true);
			effect.SetActive(true);
			TweenColor tween = null;
			foreach(var it in wallTiles) {
				MeshRenderer meshrend = it.GetComponent<MeshRenderer>(); // the parts should have the same transparent material for this to work.
				// Tiles without a mesh renderer vanish at once instead of fading.
				if(meshrend == null) {
					it.SetActive(false);
					continue;
				}
				// The first material slot gets TransparentMaterial and every other slot gets
				// TransparentMaterial2. Three slots, for example, become Transparent,
				// Transparent2, Transparent2.
				if(meshrend.materials.Length>1){
					Material[] materials = new Material[meshrend.materials.Length];
					
					for(int i=0; i < meshrend.materials.Length; i++) {
						if(i==0)
							materials[0] = TransparentMaterial;
						else
							materials[i] = TransparentMaterial2;
					}
					meshrend.materials = materials;
				} else {
					meshrend.material = TransparentMaterial;
				}
			
				// Slot 0 fades through an NGUI tween on the tile, and further slots fade through
				// GoKit; both run two seconds.
				if(meshrend.materials.Length == 1){
					Color newcol = meshrend.material.color;
					newcol.a = 0f;
					tween = TweenColor.Begin(it, 2f, newcol);
				}
				else
				{
					for(int i=0; i < meshrend.materials.Length; i++) {
						Color newcol = meshrend.materials[i].color;
						newcol.a = 0f;
						if (i == 0) {
							tween = TweenColor.Begin(it, 2f, newcol);
						} else {
							GoKitTweenExtensions.colorTo(meshrend.materials[i],2f,newcol);
						}
					}					
				}
				
			}
			// Only the last tile's tween carries the callback, and that callback hides all tiles
			// together. If no tile had a renderer, the tiles are already inactive.
			if(tween!=null){ // We're already tweening, so we can add this to the current tween.
				tween.onFinished = delegate(UITweener t) {
						foreach(var it2 in wallTiles) {
							it2.SetActive(false);
						}
					};
			}
		}
		
		lockstate = which;

		// update dungeon data for save
		dds[internalname] = which;

	}
}
