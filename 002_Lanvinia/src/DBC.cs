/*
 * Test battle scene with a dwarf and an orc standing on two neighbouring tiles. Right-click
 * toggles the orbit camera and the scroll wheel zooms it. Animation events call executeAttack,
 * which sets the attacker, target and response for BattleController. A slider sets the time scale.
 */
using UnityEngine;
using PRIVIVAN.Model;
using System.Collections.Generic;
public class DBC: BattleController {
	public BattleCharBehaviour dwarf;
	public BattleCharBehaviour orc;
	Dictionary<Point, Tile> board;
	public MouseOrbit mo;
	// Use this for initialization
	void Start () {
		dwarf.bc=orc.bc= this;
		dwarf.data = new BattleCharacter();
		orc.data = new BattleCharacter();
		board = new Dictionary<Point, Tile> ();
		board.Add (new Point (0, 0), new Tile (0, 0, true));
		board.Add (new Point (0, 1), new Tile (0, 1, true));
		orc.data.setPosition (new Point (0, 0), board);
		dwarf.data.setPosition (new Point (0, 1), board);
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetMouseButtonDown(1))
			mo.enabled = !mo.enabled;
		float v=Input.GetAxis("Mouse ScrollWheel");
		if(v!=0 && mo.enabled){
			// Example: a scroll of 0.1 moves the camera 0.3 closer. The distance always stays
			// between 1 and 5.
			mo.distance=Mathf.Clamp(mo.distance-v*3, 1, 5);
		}
	}
	#region Anim Event
	void executeAttack(GameObject sender){
		currentTarget = orc;
		currentAttacker = dwarf;
		// The name of the sending object selects the defender's response. An unknown name keeps
		// the previous response.
		if (sender.name == "athit") {
			attackResponse = "hit";
		} else if (sender.name == "atblock") {
			attackResponse = "block";
		} else if (sender.name == "atblockdie") {
			attackResponse = "blockHitDie";
		} else if (sender.name == "atblockhit") {
			attackResponse = "blockHit";
		} else if (sender.name == "atmiss") {
			attackResponse = "none";
		}
		atready=false;
		currentAttacker.turnTowards (currentTarget.data.position, 0);
		
		// The defender only turns and becomes busy if it must react. A miss leaves it ready at
		// once.
		if (attackResponse != "none") {
			defready = false;
			currentTarget.turnTowards (currentAttacker.data.position, 0); 
		}else{
			defready=true;
		}
	}
	void OnTimeSliderChange(float newval){
		// Example: a slider value of 0.5 gives normal speed 1.0, and 0 gives the lower limit of
		// 0.02.
		Time.timeScale=Mathf.Clamp(newval*2f, 0.02f, 2f);
	}
	#endregion
}
