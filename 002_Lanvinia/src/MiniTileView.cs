/*
 * Stands for one small grid cell of the battle arena. Awake builds a walkable Tile from globalpos
 * and takes its elevation from the local height. checkObstacle probes the "Walls" layer with
 * raycasts to flag obstacles and sight blockers. NGUI input events on the cell are forwarded to
 * the BattleArenaView when one is assigned.
 */
using UnityEngine;
using PRIVIVAN.Model;

public class MiniTileView : MonoBehaviour {
    private Vector2 tileid;
	public Vector2 globalpos;
	public Tile tile;
	public BattleArenaView bav;
	private TileView tv;
	private Ray r;
	public bool showRays = false;

	void Awake () {
		// Both coordinates are floored, so 3.7 becomes 3.
		tile = new Tile(Mathf.FloorToInt(globalpos.x), Mathf.FloorToInt(globalpos.y), true);
		tile.elevation = this.transform.localPosition.y;
	}

	public void checkObstacle() {
		// check for obstacles
		Vector3 origin = new Vector3(0, -5, 0); // lower from base height
        Vector3 direction = Vector3.up;
        r = new Ray(transform.TransformPoint(origin), transform.TransformDirection(direction));
        // A mask holding only the "Walls" layer bit.
        int layer = 1 << LayerMask.NameToLayer("Walls");
		// The ray starts 5 local units below the tile and runs 6 units up, so walls reaching into
		// that span mark an obstacle.
		if(Physics.Raycast(r, 6f, layer)) {
			tile.hasObstacle = true;
			// sightblock only if taller than height + camera. cam should be at ~3-5
			origin = new Vector3(0, 10, 0); 
			direction = Vector3.up * -1f;
			// Run only for obstacles: this ray starts 10 local units above the tile and runs 8.5
			// down, so it reaches about 1.5 above it, and only walls taller than that block sight.
			Ray r2 = new Ray(transform.TransformPoint(origin), transform.TransformDirection(direction));
			if(Physics.Raycast(r2, 8.5f, layer)) {
				tile.hasSightblock = true;
			}
		}
	}

	void OnDrag(Vector2 delta) {
		if(bav != null){
			bav.OnDrag(delta);
		}
	}

	void OnClick() {
		// Touch ID -1 is NGUI's left mouse button, so other buttons and touches do not click
		// tiles.
		if(bav != null && UICamera.currentTouchID == -1) {
			bav.OnTileClick(tile);
		}
	}

	void OnTooltip(bool show) {
		if(bav !=null) {
			bav.OnTileTooltip(tile, show);
		}
	}

	void OnHover(bool isIn) {
		if(bav != null) {
			bav.OnTileHover(tile, isIn);
		}
	}

	void OnPress(bool isDown) {
		if(bav != null) {
			bav.OnPress(isDown);
		}
	}

	void OnScroll(float delta) {
		if(bav != null) {
			bav.OnScroll(delta);
		}
	}
}
