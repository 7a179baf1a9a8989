/*
 * Stands for one large arena tile. Its grid coordinates are read from the object's name, split at
 * '_', from the second and third parts. Click, tooltip and hover events from its small tiles are
 * forwarded to the BattleArenaView.
 */
using UnityEngine;
using PRIVIVAN.Model;
using System;

public class TileView : MonoBehaviour {
    public BattleArenaView bav;
    /// <summary>
    /// (-1,-1) marks coordinates not yet parsed.
    /// </summary>
    Vector2 bigtileid = new Vector2(-1,-1);

    public Vector2 globalloc { 
        get {
            // Parses on demand when globalloc is read before Start has run; a name such as "t_3_5"
            // gives (3,5).
            if(bigtileid.x == -1 && bigtileid.y == -1) {
                var sp = base.name.Split('_');
                bigtileid = new Vector2(Convert.ToSingle(sp[1]), Convert.ToSingle(sp[2]));
            }
            return bigtileid;
        }
    }

    void Start() {
        var sp = base.name.Split('_');
        bigtileid = new Vector2(Convert.ToSingle(sp[1]), Convert.ToSingle(sp[2]));
    }

	public void OnMinitileClick(Tile pos) {
        bav.OnTileClick(pos);
	}

	public void OnMinitileTooltip(Tile pos, bool show) {
		bav.OnTileTooltip(pos, show);
	}

	public void OnMinitileHover(Tile globalpos, bool isIn) {
        bav.OnTileHover(globalpos, isIn);
	}
}
